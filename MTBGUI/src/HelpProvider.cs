using ixrolia.AshInet;

namespace MTBGUI
{
    /// <summary>
    /// Opens the online help at a topic through AshInet's web target "help".
    /// </summary>
    public static class HelpProvider
    {
        public static void OpenHelp(string topic)
        {
            AshInetConnector.OpenWebTargetInBrowser("help", "x-topic=" + topic);
        }
    }
}
