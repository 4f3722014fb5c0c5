using System;
using System.ServiceModel;
using ALDATO.EcoSystem;
using ALDATO.Licensing;
using Xunit;

namespace MTB.Tests.Licensing
{
    /// <summary>
    /// Tests that use the single ProcessWorker or the GUI messages run on their own.
    /// </summary>
    [CollectionDefinition("ProcessWorker", DisableParallelization = true)]
    public class ProcessWorkerCollection
    {
    }

    /// <summary>
    /// The licence check against the licence-server stand-in (run-tests.sh starts it at the address
    /// of tests/app.config), which refuses every call with the fault KeyNotFound.
    /// </summary>
    [Collection("ProcessWorker")]
    public class LicenseManagerTests
    {
        [Fact]
        public void TheStartCheckIsRefusedAndNoWorkerIsMade()
        {
            ProcessWorker.DisposeInstance();

            var fault = Assert.Throws<FaultException>(() => ProcessWorker.Instance(true));

            Assert.Equal("KeyNotFound", fault.Code.Name);
            Assert.Throws<InvalidOperationException>(() => ProcessWorker.Instance(false));
        }

        [Fact]
        public void JobDoneTakesTheUsedCreditsOffBeforeTheRefusedCall()
        {
            LicenseManager.Instance.CreditsForInfo = 10;
            try
            {
                var fault = Assert.Throws<FaultException>(() => LicenseManager.JobDone(3));

                Assert.Equal("KeyNotFound", fault.Code.Name);
                Assert.Equal(7, LicenseManager.Instance.CreditsForInfo);
            }
            finally
            {
                LicenseManager.Instance.CreditsForInfo = null;
            }
        }
    }
}
