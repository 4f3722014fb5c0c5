/*
 * Walks Trace.Listeners and collects the file each one writes: the log file of a
 * DefaultTraceListener, or the FileStream behind a TextWriterTraceListener's StreamWriter. It
 * returns only existing files, each once, in listener order.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace MTBGUI
{
    /// <summary>
    /// Finds the log files the trace listeners of this process write, to attach them to a
    /// problem report.
    /// </summary>
    public static class TraceListenerSIFile
    {
        public static IEnumerable<string> GetLogFilesFromTraceInstance()
        {
            var files = new List<string>();
            foreach (TraceListener listener in Trace.Listeners)
            {
                string file = null;

                var defaultListener = listener as DefaultTraceListener;
                if (defaultListener != null)
                {
                    file = defaultListener.LogFileName;
                }

                var writerListener = listener as TextWriterTraceListener;
                if (writerListener != null)
                {
                    var writer = writerListener.Writer as StreamWriter;
                    var stream = writer != null ? writer.BaseStream as FileStream : null;
                    if (stream != null)
                    {
                        // Flushing puts buffered entries into the file before it is attached.
                        writer.Flush();
                        file = stream.Name;
                    }
                }

                // Listeners without a file, deleted files and files shared by two listeners add
                // nothing.
                if (!string.IsNullOrEmpty(file) && File.Exists(file) && !files.Contains(file))
                {
                    files.Add(file);
                }
            }
            return files;
        }
    }
}
