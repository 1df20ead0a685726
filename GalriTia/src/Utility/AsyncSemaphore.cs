/*
 * Provides an awaitable counting semaphore. WaitAsync takes a slot at once while the count is
 * positive; otherwise it queues a TaskCompletionSource and returns its task. Release hands the
 * slot to the oldest waiter, or increments the count when no one is waiting. Example: with
 * initialCount 1, the first wait completes and the count drops to 0. The second wait is queued,
 * and a Release completes it while the count stays at 0.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalriTia.Utility
{
    public class AsyncSemaphore
    {
        /// <summary>
        /// A shared, already-completed task returned whenever a slot is free, so no new task is
        /// allocated.
        /// </summary>
        private static readonly Task CompletedTask = TaskFromResult(true);
        private readonly Queue<TaskCompletionSource<bool>> waitersQueue = new Queue<TaskCompletionSource<bool>>();
        private int currentCount;

        public AsyncSemaphore(int initialCount)
        {
            if (initialCount < 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(initialCount));
            }

            currentCount = initialCount;
        }

        public Task WaitAsync()
        {
            // The queue object doubles as the lock, guarding both the queue and currentCount.
            lock (waitersQueue)
            {
                if (currentCount > 0)
                {
                    --currentCount;
                    return CompletedTask;
                }
                var waiter = new TaskCompletionSource<bool>();
                waitersQueue.Enqueue(waiter);
                return waiter.Task;
            }
        }

        /// <summary>
        /// Return a new Task completion source that has already had SetResult called on it.
        /// </summary>
        private static Task<T> TaskFromResult<T>(T result)
        {
            var tcs = new TaskCompletionSource<T>();
            tcs.SetResult(result);
            return tcs.Task;
        }

        public void Release()
        {
            TaskCompletionSource<bool> toRelease = null;
            lock (waitersQueue)
            {
                if (waitersQueue.Count > 0)
                {
                    toRelease = waitersQueue.Dequeue();
                }
                else
                    ++currentCount;
            }
            // SetResult runs outside the lock, so continuations of the released waiter cannot run
            // while the lock is held.
            toRelease?.SetResult(true);
        }
    }
}
