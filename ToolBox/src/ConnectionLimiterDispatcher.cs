using System.Diagnostics;
using System.Threading;

namespace ToolBox
{
    /// <summary>
    /// Hands out the slots of <see cref="ConnectionLimiter"/> as handles, so a caller needs to keep
    /// only the handle to release its slot and the elapsed time is measured here.
    /// </summary>
    public static class ConnectionLimiterDispatcher
    {
        /// <summary>
        /// Waits for a free slot and returns its handle. Throws OperationCanceledException when the
        /// token is cancelled before a slot is taken.
        /// </summary>
        public static object StartConnection(CancellationToken cancellationToken)
        {
            ConnectionLimiter.StartConnection(cancellationToken);
            return Stopwatch.StartNew();
        }

        /// <summary>
        /// Releases the slot of a handle from <see cref="StartConnection"/>; exactly one call per handle.
        /// </summary>
        public static void StopConnection(object connection, long? bytesRead)
        {
            ConnectionLimiter.StopConnection(((Stopwatch)connection).Elapsed, bytesRead);
        }
    }
}
