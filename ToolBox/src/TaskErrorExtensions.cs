using Logging;

// In the namespace of Task, so every file that starts tasks sees these without a further using.
namespace System.Threading.Tasks
{
    /// <summary>
    /// Continuations that observe and log a task's failure, so no exception stays unobserved.
    /// </summary>
    public static class TaskErrorExtensions
    {
        /// <summary>
        /// Logs a fault of the task; the returned task ends when the task ends.
        /// </summary>
        public static Task ContinueCollectError(this Task task)
        {
            return task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Log<Task>.LogException(t.Exception, "Task failed", Diagnostics.TraceEventType.Error);
                }
            });
        }

        /// <summary>
        /// Logs a fault of the task and passes its result on; the result of a faulted or
        /// cancelled task still throws.
        /// </summary>
        public static Task<TResult> ContinueCollectError<TResult>(this Task<TResult> task)
        {
            return task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Log<Task>.LogException(t.Exception, "Task failed", Diagnostics.TraceEventType.Error);
                }
                return t.Result;
            });
        }
    }
}
