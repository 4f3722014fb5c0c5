using System;
using System.Diagnostics;

namespace Logging
{
    /// <summary>
    /// Logger of one class: writes each entry to the <see cref="Trace"/> listeners with the
    /// class name as source.
    /// </summary>
    /// <typeparam name="T">The class that logs</typeparam>
    public static class Log<T> where T : class
    {
        private static readonly string source = typeof(T).Name;

        public static void LogInfo(string message)
        {
            Write(TraceEventType.Information, message);
        }

        public static void LogInfo(string format, params object[] args)
        {
            Write(TraceEventType.Information, string.Format(format, args));
        }

        public static void LogVerbose(string format, params object[] args)
        {
            Write(TraceEventType.Verbose, string.Format(format, args));
        }

        public static void LogError(string message)
        {
            Write(TraceEventType.Error, message);
        }

        public static void LogError(string format, params object[] args)
        {
            Write(TraceEventType.Error, string.Format(format, args));
        }

        public static void LogException(Exception ex)
        {
            LogException(ex, null, TraceEventType.Error);
        }

        /// <summary>
        /// Writes the message (if any) and the exception with its stack trace.
        /// </summary>
        public static void LogException(Exception ex, string message, TraceEventType eventType)
        {
            Write(eventType, string.IsNullOrEmpty(message) ? ex.ToString() : message + Environment.NewLine + ex);
        }

        /// <summary>
        /// Writes the message and the current call stack without the given number of frames
        /// above the caller.
        /// </summary>
        public static void StackTrace(string message, int skipFrames, TraceEventType eventType)
        {
            Write(eventType, message + Environment.NewLine + new StackTrace(skipFrames + 1, true));
        }

        private static void Write(TraceEventType eventType, string message)
        {
            TraceEventCache eventCache = new TraceEventCache();
            lock (Trace.Listeners)
            {
                foreach (TraceListener listener in Trace.Listeners)
                {
                    listener.TraceEvent(eventCache, source, eventType, 0, message);
                    if (Trace.AutoFlush)
                    {
                        listener.Flush();
                    }
                }
            }
        }
    }
}
