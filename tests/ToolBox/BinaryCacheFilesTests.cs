/*
 * Tests a byte-array cache stored as files under one temporary folder, with each entry keyed by a
 * type name and an id. Each test builds caches through NewCache, which constructs a cache on the
 * folder and calls Init before use. Several instances on the same folder share whatever is on
 * disk. Dispose removes the folder so that runs do not see each other's entries.
 */
using System;
using System.IO;
using System.Threading;
using ToolBox;
using Xunit;

namespace MTB.Tests.ToolBox
{
    public class BinaryCacheFilesTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the GUID gives every test its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "mtb-cache-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                // The delete is recursive because the cache writes a subfolder per type, as the
                // Reorganize test shows.
                Directory.Delete(folder, true);
            }
        }

        private BinaryCacheFiles NewCache()
        {
            var cache = new BinaryCacheFiles(folder);
            cache.Init();
            return cache;
        }

        [Fact]
        public void AddGetDropAndClear()
        {
            var cache = NewCache();
            // Ids with a slash and a question mark, and the same id under two types, are stored as
            // separate entries. Three entries of 3, 1 and 2 bytes give Count 3 and CurrentSize 6.
            cache.Add("MBUrl", "id/1?x", new byte[] { 1, 2, 3 });
            cache.Add("MBUrl", "id2", new byte[] { 4 });
            cache.Add("Other", "id/1?x", new byte[] { 5, 6 });

            byte[] data;
            Assert.True(cache.Get("MBUrl", "id/1?x", out data));
            Assert.Equal(new byte[] { 1, 2, 3 }, data);
            Assert.True(cache.Get("Other", "id/1?x", out data));
            Assert.Equal(new byte[] { 5, 6 }, data);
            Assert.Equal(3, cache.Count);
            Assert.Equal(6, cache.CurrentSize);

            Assert.True(cache.Drop("MBUrl", "id2"));
            Assert.False(cache.Exists("MBUrl", "id2"));
            // A missing entry returns false and sets data to null.
            Assert.False(cache.Get("MBUrl", "id2", out data));
            Assert.Null(data);

            // A new instance on the same folder finds what is left.
            var again = NewCache();
            // Init reads the folder, so the second instance counts the two entries left after the
            // drop.
            Assert.Equal(2, again.Count);
            again.Clear();
            Assert.Equal(0, again.Count);
            // A third instance finds nothing, so Clear removes the files and not only the index.
            Assert.False(NewCache().Exists("Other", "id/1?x"));
        }

        [Fact]
        public void EntriesExpireByTypeOrByDefaultPeriod()
        {
            var cache = NewCache();
            cache.ValidPeriod = TimeSpan.FromDays(1);
            ((IBinaryCache)cache).RegisterItemValidation("Short", TimeSpan.FromMilliseconds(1));
            cache.Add("Short", "a", new byte[] { 1 });
            cache.Add("Long", "a", new byte[] { 2 });
            // The 50 ms wait is far past 1 ms, so Short is stale. Count 1 shows that the stale
            // entry no longer counts.
            Thread.Sleep(50);

            byte[] data;
            Assert.False(cache.Exists("Short", "a"));
            Assert.False(cache.Get("Short", "a", out data));
            Assert.True(cache.Get("Long", "a", out data));
            Assert.Equal(1, cache.Count);
        }

        [Fact]
        public void ReorganizeRereadsTheFolderAndKeepsTheLimits()
        {
            var cache = NewCache();
            for (int i = 0; i < 5; i++)
            {
                cache.Add("T", "id" + i, new byte[10]);
                // The pause gives each entry a distinct time, so the newest entries can be told
                // apart when the limit trims.
                Thread.Sleep(20);
            }
            // A file removed behind the cache's back leaves the index on Reorganize.
            File.Delete(Directory.GetFiles(Path.Combine(folder, "T"))[0]);
            cache.MaxItems = 2;
            // Five 10-byte entries minus the deleted file leave four. With MaxItems 2, Reorganize
            // keeps two entries, 20 bytes, both on disk and in the index.
            cache.Reorganize();

            Assert.Equal(2, cache.Count);
            Assert.Equal(20, cache.CurrentSize);
            Assert.Equal(2, Directory.GetFiles(Path.Combine(folder, "T")).Length);
            // The newest entries stay.
            Assert.True(cache.Exists("T", "id4"));
            Assert.True(cache.Exists("T", "id3"));
        }
    }
}
