using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ALDATO.Licensing;
using ALDATO.Properties;
using ALDATO.Worker;
using Logging;
using ToolBox;
using ToolBox.Azure;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MTB.Tests")]

namespace ALDATO.EcoSystem
{
    /// <summary>
    /// The single worker of the program: registry of proceedings and workers, secure keys,
    /// storage, cache, and the run of a job.
    /// </summary>
    public partial class ProcessWorker
    {
        #region declarations
        /// <summary>
        /// Name of the secure key that holds the connection string of the storage account.
        /// </summary>
        public const string StorageConnectionStringKey = "StorageConnectionString";

        /// <summary>
        /// The licence call that starts a job: it may lower the count and gives new secure keys.
        /// </summary>
        internal delegate byte[] StartJobHandler(ref int countItems);

        static ProcessWorker instance;
        static readonly object instanceLock = new object();

        readonly StartJobHandler startJob;
        readonly Action<int> jobDone;
        readonly Dictionary<string, string> secureKeys = new Dictionary<string, string>();
        readonly Dictionary<Guid, object> registry = new Dictionary<Guid, object>();
        readonly List<IJob> runningJobs = new List<IJob>();
        readonly TraceSwitch tracelevel = new TraceSwitch("ALDATO", "Trace level of the process worker");
        IEnumerable<IMediaItem> mediaItemsFile = new IMediaItem[0];
        StorageObjects so;
        IBinaryCache cache;
        int? degreeOfParallelism;
        #endregion

        #region constructors
        /// <summary>
        /// Instance builds it after the licence check with LicenseManager's job calls; tests that
        /// begin behind the check hand their own.
        /// </summary>
        internal ProcessWorker(StartJobHandler startJob, Action<int> jobDone)
        {
            this.startJob = startJob;
            this.jobDone = jobDone;
        }
        #endregion

        #region instance
        /// <summary>
        /// The single worker. With create the first call runs the licence check: a refusal of the
        /// licence service comes out as its FaultException and no worker is made. Without create a
        /// missing worker throws.
        /// </summary>
        public static ProcessWorker Instance(bool create)
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    if (!create)
                        throw new InvalidOperationException("The process worker has not been created");

                    byte[] keysData = LicenseManager.SecureKeys;
                    var worker = new ProcessWorker(LicenseManager.StartJob, LicenseManager.JobDone);
                    worker.UpdateSecureKeys(keysData);
                    instance = worker;
                }
                return instance;
            }
        }

        /// <summary>
        /// Makes worker the single instance; a worker made behind the licence check is installed
        /// this way.
        /// </summary>
        internal static void SetInstance(ProcessWorker worker)
        {
            lock (instanceLock)
                instance = worker;
        }

        /// <summary>
        /// The main window closes: running jobs are cancelled.
        /// </summary>
        public static void HandleClosing()
        {
            ProcessWorker worker = instance;
            if (worker == null)
                return;
            lock (worker.runningJobs)
                worker.runningJobs.ForEach(e => e.Cancel());
        }

        /// <summary>
        /// The program ends: the cache is saved and closed, and the worker released.
        /// </summary>
        public static void DisposeInstance()
        {
            ProcessWorker worker;
            lock (instanceLock)
            {
                worker = instance;
                instance = null;
            }
            if (worker == null || worker.cache == null)
                return;
            try
            {
                worker.cache.Save();
                worker.cache.Done();
            }
            catch (Exception ex)
            {
                Log<ProcessWorker>.LogException(ex);
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// A debugger is attached; the server status check is then skipped.
        /// </summary>
        public bool IsDeveloperState
        {
            get { return Debugger.IsAttached; }
        }

        public string UserAgentProduct
        {
            get { return (Assembly.GetEntryAssembly() ?? GetType().Assembly).GetName().Name; }
        }

        public string UserAgentVersion
        {
            get { return (Assembly.GetEntryAssembly() ?? GetType().Assembly).GetName().Version.ToString(); }
        }

        /// <summary>
        /// Contact of the user agent, as the secure keys give it.
        /// </summary>
        public string UserAgentFrom
        {
            get { return GetSecureKey("UserAgentFrom"); }
        }

        public TraceSwitch Tracelevel
        {
            get { return tracelevel; }
        }

        /// <summary>
        /// Unless set, one item more than the connection speed index (0..4) at the same time.
        /// </summary>
        public int DegreeOfParallelism
        {
            get { return degreeOfParallelism ?? ModelSettings.Default.ConnectionSpeedIndex + 1; }
            set { degreeOfParallelism = value; }
        }

        public bool UseFullCache { get; set; }

        public Dictionary<string, string> SecureKeys
        {
            get { return secureKeys; }
        }

        /// <summary>
        /// Storage account of the secure keys' connection string.
        /// </summary>
        public StorageObjects SO
        {
            get
            {
                lock (secureKeys)
                {
                    string connectionString = GetSecureKey(StorageConnectionStringKey);
                    if (so == null || so.StorageAccountConnectionString != connectionString)
                        so = new StorageObjects(connectionString);
                    return so;
                }
            }
        }

        /// <summary>
        /// A file cache in the start folder, behind which the storage account's cache stands when
        /// the secure keys name one; made on first use with the cache periods registered.
        /// </summary>
        public IBinaryCache Cache
        {
            get
            {
                lock (registry)
                {
                    if (cache == null)
                    {
                        var localCache = new BinaryCacheFiles(Toolbox.ExpandRelativeFilenameToStartupDir("Cache"));
                        CacheValidationPeriod.RegisterCacheValidationPeriods<CacheLocalAttribute>(localCache, "CacheValidationPeriods");
                        if (GetSecureKey(StorageConnectionStringKey) == null)
                            cache = localCache;
                        else
                        {
                            var cloudCache = new BinaryCacheAzure(SO.StorageAccount);
                            CacheValidationPeriod.RegisterCacheValidationPeriods<CacheAzureAttribute>(cloudCache, "CacheValidationPeriods");
                            cache = new TwoStepBinaryCache(localCache, cloudCache);
                        }
                        cache.Init();
                    }
                    return cache;
                }
            }
        }

        /// <summary>
        /// Rates the connection 0..4 by loading the speed test blob of the maintenance container.
        /// </summary>
        public int AzureSpeedTest()
        {
            double speed;
            int rating = AzureToolbox.AzureSpeedTest(SO.Blob_Maintenance(false), out speed);
            Log<ProcessWorker>.LogInfo("Connection speed {0:0.0} MBit/s, index {1}", speed, rating);
            return rating;
        }
        #endregion

        #region secure keys
        /// <summary>
        /// Takes over the keys the licence service sends, encrypted for this computer's combined
        /// key; null leaves the keys as they are.
        /// </summary>
        public void UpdateSecureKeys(byte[] keysData)
        {
            if (keysData == null || keysData.Length == 0)
                return;
            byte[] key;
            using (var sha = SHA256.Create())
                key = sha.ComputeHash(Encoding.UTF8.GetBytes(LicenseManager.CombinedKey));
            var keys = new CryptedDictionary<string, string>(key).DecryptDict(keysData);
            lock (secureKeys)
                foreach (var pair in keys)
                    secureKeys[pair.Key] = pair.Value;
        }

        string GetSecureKey(string name)
        {
            string value;
            lock (secureKeys)
                return secureKeys.TryGetValue(name, out value) ? value : null;
        }
        #endregion

        #region registry
        public IProceeding GetProceedingIntf(Guid proceedingID, bool errorIfNotFound = true)
        {
            return (IProceeding)GetRegistered<ProceedingAttribute>(proceedingID, e => e.ID, errorIfNotFound);
        }

        public T GetWorkerIntf<T>(Guid workerID, bool errorIfNotFound = true) where T : IBaseWorker
        {
            object worker = GetRegistered<WorkerAttribute>(workerID, e => e.ID, errorIfNotFound);
            return worker == null ? default(T) : (T)worker;
        }

        public IBaseWorker GetWorkerIntf(Guid workerID, bool errorIfNotFound = true)
        {
            return GetWorkerIntf<IBaseWorker>(workerID, errorIfNotFound);
        }

        /// <summary>
        /// One object per id of the class that carries it in its attribute, made with this worker.
        /// </summary>
        object GetRegistered<TAttribute>(Guid id, Func<TAttribute, Guid> getId, bool errorIfNotFound) where TAttribute : Attribute
        {
            lock (registry)
            {
                object result;
                if (!registry.TryGetValue(id, out result))
                {
                    Type type = Toolbox.GetTypesWith<TAttribute>(GetType().Assembly, false)
                        .FirstOrDefault(e => !e.IsAbstract && getId((TAttribute)e.GetCustomAttributes(typeof(TAttribute), false)[0]) == id);
                    if (type == null)
                    {
                        if (errorIfNotFound)
                            throw new KeyNotFoundException(string.Format("No {0} with id {1}", typeof(TAttribute).Name, id));
                        return null;
                    }
                    result = Activator.CreateInstance(type, (IProcessWorker)this);
                    registry[id] = result;
                }
                return result;
            }
        }
        #endregion

        #region jobs
        /// <summary>
        /// Runs the proceeding over the job's items, DegreeOfParallelism at a time, as many as the
        /// licence allows; in album mode the tracks of an album go as one album item. Returns when
        /// all are done or the job is cancelled.
        /// </summary>
        public void ProcessJob(IJob job, Guid proceedingId)
        {
            IProceeding proceeding = GetProceedingIntf(proceedingId);

            int count = job.MediaItems.Count();
            UpdateSecureKeys(startJob(ref count));
            job.LimitMediaItems(count);

            var mediaItems = job.MediaItems.ToArray();
            mediaItems.ForEach(e => e.State = ProcessState.InQueue);
            IEnumerable<IMediaItem> workItems = mediaItems;
            if (ModelSettings.Default.AlbumModeActive)
            {
                mediaItemsFile = mediaItems;
                var albums = Albums.ToArray();
                workItems = albums.Concat(mediaItems.Where(e => string.IsNullOrEmpty(AlbumName(e))));
            }

            lock (runningJobs)
                runningJobs.Add(job);
            job.JobProgress.ItemsAll = mediaItems.Length;
            job.JobProgress.Start();
            try
            {
                var options = new ParallelOptions { CancellationToken = job.CancellationToken, MaxDegreeOfParallelism = Math.Max(1, DegreeOfParallelism) };
                Parallel.ForEach(workItems, options, item => proceeding.Process(job, item));
            }
            catch (OperationCanceledException)
            {
                Log<ProcessWorker>.LogInfo("Job cancelled after {0} of {1} items", job.JobProgress.ItemsDone, mediaItems.Length);
            }
            finally
            {
                job.JobProgress.Stop();
                lock (runningJobs)
                    runningJobs.Remove(job);
                mediaItemsFile = new IMediaItem[0];
                // Items a cancel left unfinished are no longer queued.
                mediaItems.Where(e => e.State == ProcessState.InQueue || e.State == ProcessState.Processing).ForEach(e => e.State = ProcessState.Unknown);
                jobDone(job.JobProgress.ItemsDone);
            }
        }

        static string AlbumName(IMediaItem mediaItem)
        {
            return mediaItem._TagOriginal == null ? null : mediaItem._TagOriginal.Album;
        }

        static IAlbumItem NewAlbumItem(string album, IEnumerable<IMediaItem> tracks)
        {
            var albumItem = new AlbumItem { Album = album };
            tracks.ForEach(albumItem.AlbumTracks.Add);
            return albumItem;
        }
        #endregion
    }
}
