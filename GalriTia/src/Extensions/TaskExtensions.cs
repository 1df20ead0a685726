using System;
using System.Threading.Tasks;

namespace GalriTia.Extensions
{
    /// <summary>
    /// Extensions for chaining task continuations.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Runs the handler with the exception of the task if it faults, and returns the task
        /// itself, so the next continuation in a chain still follows the task and sees how it
        /// ended.
        /// </summary>
        public static Task OnExceptions(this Task task, Action<AggregateException> exceptionHandler)
        {
            task.ContinueWith(
                faultedTask => exceptionHandler(faultedTask.Exception),
                System.Threading.CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
            return task;
        }
    }
}
