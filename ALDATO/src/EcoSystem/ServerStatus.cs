/*
 * Decides whether the client may use the server by downloading a `ServerStatus.xml` blob from an
 * Azure maintenance container and checking its state and minimum app version. `Check` reads
 * `Config` once, turns any load failure into `false`, and can show GUI messages for each reason.
 * `WriteSampleFile` produces a local XML file with the `Available` state.
 */
using System;
using System.IO;
using Logging;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using ToolBox;
using ToolBox.Azure;

namespace ALDATO.EcoSystem
{
    public static class ServerStatus
    {
        public enum State
        {
            Available = 0,
            NotAvailable = 1,
            Maintenance = 2,
        }
        /// <summary>
        /// Returns true only when the state is `Available` and `MinAppVersion` is not above this
        /// assembly's version.
        /// </summary>
        public static bool Check(bool showMessages)
        {
            ServerStatusConfig config;
            try
            {
                config = Config;
            }
            catch (Exception ex)
            {
                // A cancelled load still returns false, but without a message.
                if (showMessages && !(ex is OperationCanceledException))
                    MessageToGuiProxy.DoMessage(true, "ServerNotAvailable", ex.Message);
                return false;
            }

            bool isOk;
            switch (config.State)
            {
                case State.Available:
                    isOk = true;
                    break;
                case State.NotAvailable:
                    isOk = false;
                    if (showMessages)
                        MessageToGuiProxy.DoMessage(true, "ServerNotAvailable", string.Empty);
                    break;
                case State.Maintenance:
                    isOk = false;
                    if (showMessages)
                        MessageToGuiProxy.DoMessage(false, "ServerMaintenance", config);
                    break;
                default:
                    // An undefined state value throws instead of returning false.
                    throw new ArgumentOutOfRangeException();
            }

            //Check App Version
            var beanVersion = typeof(ServerStatus).Assembly.GetName().Version;
            // This runs even after a failed state check, so `Maintenance` on an outdated client
            // can show two messages. For example, a minimum of 2.1 against assembly version 2.0
            // gives false.
            if (config.MinAppVersion > beanVersion)
            {
                isOk = false;
                if (showMessages)
                    MessageToGuiProxy.DoMessage(false, "ServerDemandsClientUpdate", config.MinAppVersion);
            }

            return isOk;
        }

        public static string WriteSampleFile(string dir)
        {
            var pathToConfig = Path.Combine(dir, "ServerStatus.xml");
            // Overwrites any existing file. Only `State` is set, so other fields keep their
            // defaults.
            File.WriteAllBytes(pathToConfig, new ServerStatusConfig { State = State.Available }.ToXml());
            return pathToConfig;
        }


        /// <summary>
        /// Each read downloads the blob again, with no caching. Failures are logged and then
        /// rethrown to the caller.
        /// </summary>
        public static ServerStatusConfig Config
        {
            get
            {
                var config = new ServerStatusConfig();
                try
                {
                    var proc = ProcessWorker.Instance(true);
                    var container = proc.SO.Blob_Maintenance(false);
                    var serverStatusBlob = container.GetBlobReferenceFromServer("ServerStatus.xml");
                    config = serverStatusBlob.DownloadByteArray().FromXml<ServerStatusConfig>();
                    return config;
                }
                catch (Exception ex)
                {
                    Log<ServerStatusConfig>.LogError(ex.GetCompleteMessage(false));
                    throw;
                }
            }
        }
    }
}
