using System;
using System.Diagnostics;
using System.IO;
using ixrolia.AshInet;

namespace MTBGUI
{
    /// <summary>
    /// Opens the help at a topic: the local page "help\&lt;topic&gt;.htm" next to the program if
    /// there is one, else the online help through AshInet's web target "help".
    /// </summary>
    public static class HelpProvider
    {
        public static void OpenHelp(string topic)
        {
            var localPage = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "help", topic + ".htm");
            if (File.Exists(localPage))
            {
                Process.Start(localPage);
            }
            else
            {
                AshInetConnector.OpenWebTargetInBrowser("help", "x-topic=" + topic);
            }
        }
    }
}
