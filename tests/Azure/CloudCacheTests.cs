/*
 * Exercises the two-level binary cache, the expiry periods of the Azure blob cache, the blob and
 * container existence helpers, and the url-info table worker, all against the local storage
 * emulator. The Azure cache is made and initialized per test in the constructor. The local file
 * cache uses a random temp folder that Dispose deletes only if a test created it. Ids are fresh
 * GUIDs, so entries left in the emulator by earlier runs cannot collide with the ones a test adds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALDATO.Data;
using ALDATO.EcoSystem;
using ALDATO.Proceeding;
using ALDATO.Worker;
using ALDATO.Worker.MusicBrainz;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using ToolBox;
using ToolBox.Azure;
using Xunit;

namespace MTB.Tests.Azure
{
    /// <summary>
    /// The cloud cache and the url-info tables against the storage emulator.
    /// </summary>
    public sealed class CloudCacheTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        /// <summary>
        /// DevelopmentStorageAccount points at the local storage emulator, which has to be running
        /// for any test here.
        /// </summary>
        readonly BinaryCacheAzure cloud = new BinaryCacheAzure(CloudStorageAccount.DevelopmentStorageAccount);

        public CloudCacheTests()
        {
            cloud.Init();
        }

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        [Fact]
        public void ALocalMissIsFetchedFromTheCloudAndThenServedLocally()
        {
            // Files first, cloud second: a miss in the folder falls through to the cloud.
            var cache = new TwoStepBinaryCache(new BinaryCacheFiles(folder), cloud);
            cache.Init();
            string id = Guid.NewGuid().ToString();
            cloud.Add("Image", id, new byte[] { 1, 2, 3 });
            byte[] data;

            Assert.True(cache.Get("Image", id, out data));
            Assert.Equal(new byte[] { 1, 2, 3 }, data);
            // Drop returning true proves the entry was still in the cloud after the first Get; the
            // second Get can then only succeed from the local copy that the first Get left behind.
            Assert.True(cloud.Drop("Image", id));
            Assert.True(cache.Get("Image", id, out data));
            Assert.Equal(new byte[] { 1, 2, 3 }, data);
        }

        [Fact]
        public void CloudEntriesExpireAfterThePeriodRegisteredForTheirType()
        {
            // Reads the periods declared through CacheAzureAttribute; this is what gives the
            // Amazon url-info type the seven days checked below.
            CacheValidationPeriod.RegisterCacheValidationPeriods<CacheAzureAttribute>(cloud, "CacheValidationPeriods");
            // A zero period makes an entry stale as soon as it is added, so both Exists and Get
            // must report it missing.
            cloud.RegisterItemValidation("Expired", TimeSpan.Zero);
            string id = Guid.NewGuid().ToString();
            cloud.Add("Expired", id, new byte[] { 1 });
            byte[] data;

            Assert.Equal(TimeSpan.FromDays(7), cloud.GetItemValidation(ProcCoverSearch.CacheTypeAmazonUrlInfo));
            Assert.False(cloud.Exists("Expired", id));
            Assert.False(cloud.Get("Expired", id, out data));
        }

        [Fact]
        public void TheExistsHelpersAnswerFalseForAMissingBlobOrContainer()
        {
            var client = CloudStorageAccount.DevelopmentStorageAccount.CreateCloudBlobClient();
            var container = client.GetContainerReference("missing" + Guid.NewGuid().ToString("N"));
            // The container name is random, so it cannot exist yet.
            Assert.False(ContainerExtensions.Exists(container));
            container.Create();
            // Now the container exists but holds no blob, which covers the blob helper's missing
            // case.
            Assert.False(BlobExtensions.Exists(container.GetBlockBlobReference("missing")));
            container.Delete();
        }

        [Fact]
        public void UrlInfoRowsAreFoundForTheReleasesAndTheSecondLookupComesFromTheCache()
        {
            // Rows go straight into the table that the worker reads; medium holds the release id
            // in UTF-8 Base64.
            CloudTable table = new StorageObjects("UseDevelopmentStorage=true").Table_AmazonUrlInfo();
            var releases = new[] { Guid.NewGuid().ToString(), Guid.NewGuid().ToString() };
            var album = new AlbumItem { Album = "Album" };
            foreach (string release in releases)
            {
                var info = new WrkMBReleaseUrlInfo { gid_release = release, medium = release.ToUtf8Base64(), imageurl = release + ".jpg", url = release + ".html" };
                table.Execute(TableOperation.InsertOrReplace(new TableEntityWrapper<WrkMBReleaseUrlInfo>(info)));
                // Each release ends up under the album as one MB_Release UID carrying a tag
                // proposal with a release score.
                var tag = new TagProposal();
                tag.AddDataIntf(new ScoreRelease());
                var uid = new UID(WellKnownUIDs.MB_Release, release);
                uid.AddDataIntf(tag);
                album.AddDataIntf(uid);
            }
            // Licence callbacks that do nothing; the worker is only passed through to Process.
            var worker = new ProcessWorker((ref int count) => null, count => { });
            int queries = 0;
            var found = new List<string>();
            // The table factory counts its calls, and the found callback records "image url,
            // space, page url" for each row and returns no result.
            var wrk = new WrkAzureTableBase<CloudCacheTests>(
                () => { queries++; return table; },
                (job, mediaItem, imageUrl, url, tagProposal) => { lock (found) found.Add(imageUrl + " " + url); return null; },
                ProcCoverSearch.CacheTypeAmazonUrlInfo);

            wrk.Process(new JobMediaItems(), album, worker);
            wrk.Process(new JobMediaItems(), album, worker);

            // Two Process runs but one table query: the second run is served from the cache kept
            // under the Amazon url-info type. Each of the two releases is still reported on both
            // runs, so four entries are expected, two per release.
            Assert.Equal(1, queries);
            Assert.Equal(releases.SelectMany(e => new[] { e + ".jpg " + e + ".html", e + ".jpg " + e + ".html" }).OrderBy(e => e), found.OrderBy(e => e));
        }
    }
}
