/*
 * Runs AshInetConnector against the native library it loads and checks two outcomes: a fresh start
 * reports a trial version with an empty registration key, and a problem report leaves the debug
 * text and each given log file in the folder named by ASH_INET2_REPORT_DIR. Both tests go through
 * Start, which switches the connector on before initializing it from the test's base directory.
 */
using System;
using System.IO;
using ixrolia.AshInet;
using Xunit;

namespace MTB.Tests.AshInet
{
    /// <summary>
    /// AshInetConnector over the native stand-in (stubs/ash_inet2, found through LD_LIBRARY_PATH).
    /// </summary>
    public class AshInetConnectorTests
    {
        private static AshInetResult Start()
        {
            // Set on every call, so each test starts from an active connector whatever an earlier
            // test left behind.
            AshInetConnector.AshInetActive = true;
            return AshInetConnector.Initialize(AppDomain.CurrentDomain.BaseDirectory, "1.0.0", "en-US");
        }

        [Fact]
        public void Initialize_StartsAsTrialWithoutRegistrationKey()
        {
            Assert.Equal(AshInetResult.Ok, Start());
            Assert.True(AshInetConnector.AshInetInitialized);
            Assert.Equal(AshInetVersionType.TrialVersion, AshInetConnector.VersionType());
            Assert.Equal(string.Empty, AshInetConnector.GetRegistrationKey());
        }

        [Fact]
        public void SendProblemReport_DeliversDebugTextAndLogFiles()
        {
            string root = Path.Combine(Path.GetTempPath(), "ashinet-" + Guid.NewGuid().ToString("N"));
            string reportDir = Path.Combine(root, "report");
            Directory.CreateDirectory(reportDir);
            string log1 = Path.Combine(root, "MTB.log");
            string log2 = Path.Combine(root, "MTB.1.log");
            File.WriteAllText(log1, "first log line");
            File.WriteAllText(log2, "older log line");
            // The report folder is handed over through a process-wide environment variable, so it
            // is cleared in finally to keep later tests from writing into a deleted folder.
            Environment.SetEnvironmentVariable("ASH_INET2_REPORT_DIR", reportDir);
            try
            {
                Start();
                AshInetConnector.SendProblemReport(new[] { log1, log2 }, "UserID: U1, UserKey: , FirstVendingContext: X");

                // The debug text is stored as ProblemReport1.txt, while each log file keeps its
                // own name.
                Assert.Equal("UserID: U1, UserKey: , FirstVendingContext: X", File.ReadAllText(Path.Combine(reportDir, "ProblemReport1.txt")));
                Assert.Equal("first log line", File.ReadAllText(Path.Combine(reportDir, "MTB.log")));
                Assert.Equal("older log line", File.ReadAllText(Path.Combine(reportDir, "MTB.1.log")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ASH_INET2_REPORT_DIR", null);
                Directory.Delete(root, true);
            }
        }
    }
}
