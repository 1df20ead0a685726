using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GalriTia.Utility
{
    /// <summary>
    /// Runs queued tasks on its own single-threaded-apartment threads, for work with COM objects
    /// that must stay on an STA thread. Up to the given number of threads run at once; a thread
    /// ends when the queue is empty, and a new one starts when tasks are queued again.
    /// </summary>
    public class StaTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// The scheduler whose thread is the current one, so tasks are run inline only on this
        /// scheduler's own threads.
        /// </summary>
        [ThreadStatic]
        private static StaTaskScheduler currentScheduler;

        private readonly Queue<Task> tasks = new Queue<Task>();
        private readonly int maximumThreadCount;
        private int threadCount;

        public StaTaskScheduler(int numberOfThreads)
        {
            if (numberOfThreads < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfThreads));
            }

            maximumThreadCount = numberOfThreads;
        }

        public override int MaximumConcurrencyLevel
        {
            get
            {
                return maximumThreadCount;
            }
        }

        protected override void QueueTask(Task task)
        {
            lock (tasks)
            {
                tasks.Enqueue(task);
                if (threadCount < maximumThreadCount)
                {
                    threadCount++;
                    // Background threads, so a task still queued does not keep the host running.
                    var thread = new Thread(RunTasks) { IsBackground = true, Name = "StaTaskScheduler" };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                }
            }
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // A task already in the queue is left there for a thread to take.
            return !taskWasPreviouslyQueued && currentScheduler == this && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (tasks)
            {
                return tasks.ToArray();
            }
        }

        private void RunTasks()
        {
            currentScheduler = this;
            while (true)
            {
                Task task;
                lock (tasks)
                {
                    if (tasks.Count == 0)
                    {
                        threadCount--;
                        return;
                    }

                    task = tasks.Dequeue();
                }

                TryExecuteTask(task);
            }
        }
    }
}
