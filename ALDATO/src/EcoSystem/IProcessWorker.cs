/*
 * Host service that resolves proceedings and workers by GUID and hands out shared settings:
 * user-agent parts, trace level, parallelism, a binary cache and keys. Each lookup takes
 * errorIfNotFound, which is true by default.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ALDATO.Worker;
using ToolBox;

namespace ALDATO.EcoSystem
{
    public interface IProcessWorker
    {
        IProceeding GetProceedingIntf(Guid proceedingID, bool errorIfNotFound = true);
        /// <summary>
        /// Typed overload, limited to IBaseWorker types.
        /// </summary>
        T GetWorkerIntf<T>(Guid workerID, bool errorIfNotFound = true) where T : IBaseWorker;
        IBaseWorker GetWorkerIntf(Guid workerID, bool errorIfNotFound = true);
        String UserAgentProduct { get; }
        String UserAgentVersion { get; }
        String UserAgentFrom { get; }

        TraceSwitch Tracelevel { get; }

        int DegreeOfParallelism { get; set; }

        IBinaryCache Cache { get; }
        bool UseFullCache { get; }
        void UpdateSecureKeys(byte[] keysData);
        Dictionary<string, string> SecureKeys { get; }
    }
}
