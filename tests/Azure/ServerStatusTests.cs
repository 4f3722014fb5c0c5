/*
 * Checks ServerStatus.Check against a ServerStatus.xml blob in the emulator's maintenance
 * container. A sample config reads back as available and passes without any message, while a
 * maintenance or not-available state, a minimum app version of 99.0, or a missing blob fails the
 * check with exactly one GUI message. The constructor installs a ProcessWorker whose storage key
 * points at the emulator and subscribes to GUI messages; Dispose undoes both, which is why the
 * class sits in the ProcessWorker collection and doesn't run in parallel with other users of the
 * shared worker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ALDATO.EcoSystem;
using Microsoft.WindowsAzure.Storage.Blob;
using ToolBox;
using ToolBox.Azure;
using Xunit;

namespace MTB.Tests.Azure
{
    /// <summary>
    /// ServerStatus against the storage emulator, with the worker made behind the licence check.
    /// </summary>
    [Collection("ProcessWorker")]
    public sealed class ServerStatusTests : IDisposable
    {
        const string Emulator = "UseDevelopmentStorage=true";

        readonly List<MessageToGuiEventArgs> messages = new List<MessageToGuiEventArgs>();
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly ICloudBlob statusBlob = new StorageObjects(Emulator).Blob_Maintenance().GetBlockBlobReference("ServerStatus.xml");

        public ServerStatusTests()
        {
            var worker = new ProcessWorker((ref int count) => null, count => { });
            // Points the worker's storage connection at the emulator, where the tests write the
            // status blob.
            worker.SecureKeys[ProcessWorker.StorageConnectionStringKey] = Emulator;
            ProcessWorker.SetInstance(worker);
            MessageToGuiProxy.Message += messages.Add;
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            MessageToGuiProxy.Message -= messages.Add;
            ProcessWorker.SetInstance(null);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TheSampleConfigIsReadBackAndTheServerIsAvailable()
        {
            // WriteSampleFile returns the path of the sample it writes into the temp folder; that
            // file's bytes become the status blob.
            statusBlob.UploadByteArray(File.ReadAllBytes(ServerStatus.WriteSampleFile(folder)));

            Assert.Equal(ServerStatus.State.Available, ServerStatus.Config.State);
            Assert.True(ServerStatus.Check(true));
            Assert.Empty(messages);
        }

        [Theory]
        [InlineData(ServerStatus.State.Maintenance, null, "ServerMaintenance")]
        [InlineData(ServerStatus.State.NotAvailable, null, "ServerNotAvailable")]
        [InlineData(ServerStatus.State.Available, "99.0", "ServerDemandsClientUpdate")]
        [InlineData(null, null, "ServerNotAvailable")]
        public void AServerNotReadyFailsTheCheckWithTheMessageTheGuiShows(ServerStatus.State? state, string minAppVersion, string ident)
        {
            // Cleared first, so the case with a null state sees no blob at all.
            statusBlob.DeleteIfExists();
            if (state != null)
            {
                var config = new ServerStatusConfig { State = state.Value };
                if (minAppVersion != null)
                    config.MinAppVersion = new Version(minAppVersion);
                statusBlob.UploadByteArray(config.ToXml());
            }

            Assert.False(ServerStatus.Check(true));

            var message = Assert.Single(messages);
            Assert.Equal(ident, message.MsgIdent);
            // The maintenance message carries the config as its first argument, and the update
            // message carries the required version.
            if (state == ServerStatus.State.Maintenance)
                Assert.Equal(state, ((ServerStatusConfig)message.Args[0]).State);
            if (minAppVersion != null)
                Assert.Equal(new Version(minAppVersion), message.Args[0]);
        }
    }
}
