/*
 * Acts as a counting gate for connections: two static counters are guarded by a lock on the
 * class's Type object. StartConnection polls until the count is below the limit and then takes a
 * slot. StopConnection gives one slot back. Each successful StartConnection needs exactly one
 * matching StopConnection, or the count drifts.
 */
using System;
using System.Threading;

namespace ToolBox
{
    public static class ConnectionLimiter
    {
        /// <summary>
        /// Information at this time
        /// </summary>
        private static int _currentConnections = 0;
        /// <summary>
        /// Defaults to 4 slots. Lowering the limit does not end connections already counted; new
        /// callers wait until the count falls below it.
        /// </summary>
        private static int _concurrentConnections = 4;

        public static int ConcurrentConnections
        {
            get
            {
                lock (typeof(ConnectionLimiter))
                {
                    return _concurrentConnections;
                }
            }
            set
            {
                lock (typeof(ConnectionLimiter))
                {
                    _concurrentConnections = value;
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread, rechecking every 50 ms. Cancellation is checked before each
        /// attempt, so a cancelled caller throws OperationCanceledException without taking a slot.
        /// </summary>
        public static void StartConnection(CancellationToken cancellationToken)
        {
            bool inProcess;
            do
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The check and the taking of the slot share one lock, so two callers cannot both
                // pass the check for the last free slot.
                lock (typeof(ConnectionLimiter))
                {
                    inProcess = _currentConnections >= _concurrentConnections;
                    if (!inProcess)
                    {
                        _currentConnections++;
                    }
                }

                if (inProcess)
                {
                    Thread.Sleep(50);
                }
            }
            while (inProcess);
        }

        public static void StopConnection(TimeSpan elapsed, long? bytesRead)
        {
            lock (typeof(ConnectionLimiter))
            {
                // The count is not clamped, so a StopConnection without a matching start lowers it
                // below zero.
                _currentConnections--;
            }
        }

        public static int CurrentConnections
        {
            get
            {
                lock (typeof(ConnectionLimiter))
                {
                    return _currentConnections;
                }
            }
        }
    }
}
