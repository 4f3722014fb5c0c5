using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace MTBGUI
{
    /// <summary>
    /// Keeps the application to one running instance per user session, by a named mutex.
    /// </summary>
    public static class SingleInstance
    {
        private static Mutex _mutex;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private const int SW_RESTORE = 9;

        /// <summary>
        /// True if another instance holds <paramref name="appGuid"/>; with <paramref name="activateRunning"/>
        /// that instance's main window is brought to the front. Otherwise this instance takes the
        /// lock until <see cref="AppIsExiting"/>. There is no receiver in the program for handed-over
        /// arguments, so <paramref name="passArgs"/> has no effect.
        /// </summary>
        public static bool CheckIfAppIsAlreadyRunning(string appGuid, bool activateRunning, bool passArgs)
        {
            bool createdNew;
            var mutex = new Mutex(true, "Local\\" + appGuid, out createdNew);
            if (createdNew)
            {
                _mutex = mutex;
                return false;
            }

            mutex.Dispose();
            if (activateRunning)
            {
                var current = Process.GetCurrentProcess();
                var running = Process.GetProcessesByName(current.ProcessName).FirstOrDefault(p => p.Id != current.Id && p.MainWindowHandle != IntPtr.Zero);
                if (running != null)
                {
                    ShowWindow(running.MainWindowHandle, SW_RESTORE);
                    SetForegroundWindow(running.MainWindowHandle);
                }
            }
            return true;
        }

        /// <summary>
        /// Releases the lock, so a restarted instance passes the check.
        /// </summary>
        public static void AppIsExiting()
        {
            if (_mutex != null)
            {
                _mutex.ReleaseMutex();
                _mutex.Dispose();
                _mutex = null;
            }
        }
    }
}
