/*
 * Drives the cover search job end to end. Url-info rows for a random release id go into the
 * emulator's Amazon and Discogs tables, JPEG bytes are served by an HttpListener on a free
 * loopback port, and songs made by SongFiles and tagged with that release id run through
 * ProcessWorker.ProcessJob. The tests then check the order of results, restoring the original tag
 * after a save, download naming, cancelling, the per-job licence limit, album mode and the album
 * score factor. Each worker adds the song count it reports at the end of a job to jobsDone.
 * Dispose stops the listener, deletes the songs and switches album mode back off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ALDATO.Data;
using ALDATO.EcoSystem;
using ALDATO.Properties;
using ALDATO.Worker;
using ALDATO.Worker.MusicBrainz;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using MTB.Tests.ALDATO;
using ToolBox;
using ToolBox.Azure;
using Xunit;
using static MTB.Tests.ALDATO.SongFiles;

namespace MTB.Tests.FindCovers
{
    /// <summary>
    /// The cover search (job J7) through ProcessWorker.ProcessJob against the storage emulator,
    /// with images served on loopback. The worker is made behind the licence check, with secure
    /// keys that point at the emulator.
    /// </summary>
    public sealed class CoverSearchTests : IDisposable
    {
        /// <summary>
        /// The job id handed to ProcessJob to start the cover search.
        /// </summary>
        static readonly Guid CoverSearch = new Guid("{3BC37D45-CD78-43B2-8812-3BF8DD5B81A6}");
        const string Emulator = "UseDevelopmentStorage=true";

        readonly SongFiles songs = new SongFiles();
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, byte[]> images = new Dictionary<string, byte[]>();
        readonly string baseUrl;
        readonly List<int> jobsDone = new List<int>();
        /// <summary>
        /// Run by the serving thread on each request before it answers; one test sets it to cancel
        /// its job on the first image fetch.
        /// </summary>
        Action onRequest = () => { };

        public CoverSearchTests()
        {
            // Binding to port 0 lets the system pick a free port; the probe is then stopped and
            // that port goes into the HttpListener prefix, which needs a concrete port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            baseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            // A background thread, so a GetContext that is still blocked can't keep the test
            // process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
            songs.Dispose();
            ModelSettings.Default.AlbumModeActive = false;
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    // Blocks until a request arrives; once Dispose closes the listener it throws,
                    // and the catch below ends the thread.
                    var context = listener.GetContext();
                    onRequest();
                    byte[] data;
                    // Image writes to images from the test thread, hence the lock on both sides.
                    lock (images)
                        images.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out data);
                    context.Response.StatusCode = data == null ? 404 : 200;
                    context.Response.ContentType = "image/jpeg";
                    if (data != null)
                        context.Response.OutputStream.Write(data, 0, data.Length);
                    context.Response.Close();
                }
            }
            catch (Exception) { } // listener closed
        }

        /// <summary>
        /// A JPEG header (JFIF at 96 dpi, frame size) padded to a given length, served under name.
        /// </summary>
        string Image(string name, int side, int length)
        {
            // length has to exceed the header so the end bytes don't overwrite it; the bytes in
            // between stay zero as padding, so the file size equals length exactly.
            var data = new byte[length];
            new byte[] {
                0xFF, 0xD8, 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 1, 0, 96, 0, 96, 0, 0,
                0xFF, 0xC0, 0, 17, 8, (byte)(side >> 8), (byte)side, (byte)(side >> 8), (byte)side, 3, 1, 0x22, 0, 2, 0x11, 1, 3, 0x11, 1
            }.CopyTo(data, 0);
            // The last two bytes match the end bytes of SongFiles.Jpeg1.
            data[length - 2] = 0xFF;
            data[length - 1] = 0xD9;
            lock (images)
                images[name] = data;
            // Returns the full loopback url, as url-info rows and downloads need it.
            return baseUrl + name;
        }

        /// <summary>
        /// A url-info row of the table for the release.
        /// </summary>
        static void Row(Func<StorageObjects, CloudTable> table, string releaseId, int index, string imageUrl)
        {
            // Two rows of one release in the same table differ only in artwork_index, as the two
            // Discogs rows of the first test do; medium is the release id in UTF-8 Base64.
            var info = new WrkMBReleaseUrlInfo { gid_release = releaseId, artwork_index = index, medium = releaseId.ToUtf8Base64(), imageurl = imageUrl, url = imageUrl + ".html" };
            // InsertOrReplace avoids a conflict if a row with the same keys is already there.
            table(new StorageObjects(Emulator)).Execute(TableOperation.InsertOrReplace(new TableEntityWrapper<WrkMBReleaseUrlInfo>(info)));
        }

        string Song(string album, string releaseId)
        {
            // Made untagged and tagged here, so album and release id can vary per song and the
            // comment gives RestoreOriginalData something to bring back.
            string path = songs.Make(".mp3", false);
            using (var file = TagLib.File.Create(path))
            {
                file.Tag.Title = Path.GetFileName(path);
                file.Tag.Performers = new[] { "Band" };
                file.Tag.Album = album;
                file.Tag.MusicBrainzReleaseId = releaseId;
                file.Tag.Comment = "first pressing";
                file.Save();
            }
            return path;
        }

        /// <summary>
        /// A worker whose licence calls allow the given number of songs a job (all when null).
        /// </summary>
        ProcessWorker Worker(int? allowed = null)
        {
            // The first callback is the licence request: it sets count to the number of songs
            // allowed to run, or leaves it as it is when allowed is null. The second records the
            // count reported when the job ends.
            var worker = new ProcessWorker((ref int count) => { count = allowed ?? count; return null; }, count => { lock (jobsDone) jobsDone.Add(count); });
            worker.SecureKeys[ProcessWorker.StorageConnectionStringKey] = Emulator;
            // Songs are searched one after another.
            worker.DegreeOfParallelism = 1;
            return worker;
        }

        static JobMediaItems Job(params IMediaItem[] items)
        {
            var job = new JobMediaItems();
            items.ForEach(job.AddMediaItem);
            return job;
        }

        [Fact]
        public void SongsEndWithTheirReleasesCoversBestFirstOrWithNothingFound()
        {
            string release = Guid.NewGuid().ToString();
            // The Amazon image is larger than the Discogs one in both pixels and bytes, and the
            // second Discogs row names a file that the server answers with 404.
            Row(so => so.Table_AmazonUrlInfo(), release, 0, Image("big.jpg", 400, 3000));
            Row(so => so.Table_DiscogsUrlInfo(), release, 0, Image("small.jpg", 150, 600));
            Row(so => so.Table_DiscogsUrlInfo(), release, 1, baseUrl + "missing.jpg");
            var found = Read(Song("Album", release));
            // No release id, so no row matches; this song should end without results and without
            // errors.
            var notFound = Read(Song("Album", null));
            var job = Job(found, notFound);

            Worker().ProcessJob(job, CoverSearch);

            Assert.Empty(found.Errors);
            Assert.Equal(ProcessState.DoneAndProposalsFound, found.State);
            var results = found.Results.ToArray();
            // The failed Discogs download gives no result, so two remain: Amazon first, with the
            // higher score.
            Assert.Equal(new[] { "Amazon", "Discogs" }, results.Select(r => r._PictureProposal.Source.ToString()));
            Assert.True(results[0].ScoreValue > results[1].ScoreValue);
            Assert.Equal(new[] { 3000, 600 }, results.Select(r => r._PictureProposal.PictureData.Length));
            Assert.Equal(release, results[0]._TagProposal.GetUIDIntfs(WellKnownUIDs.MB_Release).Single().Value);
            Assert.False(notFound.HasResults);
            Assert.Empty(notFound.Errors);
            Assert.Equal(2, job.JobProgress.ItemsDone);
            Assert.False(job.JobProgress.IsActive);
            // One job, reported with both songs done.
            Assert.Equal(new[] { 2 }, jobsDone);

            // searched again: the same results, not doubled
            Worker().ProcessJob(Job(found), CoverSearch);
            // After a second search of the same song there are still two results with the release
            // id, so the search replaces results instead of adding to them.
            Assert.Equal(2, found.Results.Count());
            Assert.Equal(release, found.Results.First()._TagProposal.GetUIDIntfs(WellKnownUIDs.MB_Release).Single().Value);
        }

        [Fact]
        public void OptimizingTheBestResultKeepsTheSongsOriginalForRestore()
        {
            string release = Guid.NewGuid().ToString();
            Row(so => so.Table_AmazonUrlInfo(), release, 0, Image("optimize.jpg", 400, 3000));
            // Both rows lead to the same served bytes, so whichever result ranks first carries
            // that picture.
            Row(so => so.Table_DiscogsUrlInfo(), release, 0, baseUrl + "optimize.jpg");
            string path = Song("Album", release);
            var song = Read(path);
            Worker().ProcessJob(Job(song), CoverSearch);

            // as SaveMediaProposalsPanel saves the best result, Clear comment on
            var best = song.Results.First();
            // The picture and an emptied comment are marked for use, so the save writes both and
            // overwrites the song's "first pressing" comment.
            best._PictureProposal.UsePicture = true;
            best._TagProposal.Comments = string.Empty;
            best._TagProposal.UseComments = true;
            song.SaveProposals(new IDataIntfBase[] { best._PictureProposal, best._TagProposal });

            // A freshly read item can still restore, and the restored comment is the one Song
            // wrote, so the save kept the original aside.
            Assert.True(Read(path).RestoreOriginalData());
            Assert.Equal("first pressing", Read(path)._TagOriginal.Comments);
        }

        [Fact]
        public void ADownloadIsNamedWithoutItsQueryAndAFailedOneLeavesNoFile()
        {
            Image("download.jpg", 100, 500);

            // The query part is dropped from the file name, and the stored file has all 500 served
            // bytes.
            Assert.Equal(Path.Combine(songs.Folder, "download.jpg"), HttpTools.DownloadToFile(baseUrl + "download.jpg?size=large", songs.Folder, CancellationToken.None));
            Assert.Equal(500, new FileInfo(Path.Combine(songs.Folder, "download.jpg")).Length);
            // A 404 makes DownloadToFile return null and leave no file behind.
            Assert.Null(HttpTools.DownloadToFile(baseUrl + "gone.jpg", songs.Folder, CancellationToken.None));
            Assert.False(File.Exists(Path.Combine(songs.Folder, "gone.jpg")));
        }

        [Fact]
        public void CancellingStopsTheJob()
        {
            string release = Guid.NewGuid().ToString();
            Row(so => so.Table_AmazonUrlInfo(), release, 0, Image("cancel.jpg", 300, 1000));
            var items = Enumerable.Range(0, 3).Select(i => Read(Song("Album", release))).ToArray();
            var job = Job(items);
            // The first image request cancels the job while the first song is still being
            // searched.
            onRequest = job.Cancel;

            Worker().ProcessJob(job, CoverSearch);

            // Cancelled before any song finished: no state, no results, nothing done, and the job
            // still reports 0 to the licence callback.
            Assert.All(items, e => Assert.Equal(ProcessState.Unknown, e.State));
            Assert.All(items, e => Assert.False(e.HasResults));
            Assert.Equal(0, job.JobProgress.ItemsDone);
            Assert.False(job.JobProgress.IsActive);
            Assert.Equal(new[] { 0 }, jobsDone);
        }

        [Fact]
        public void TheLicenceLimitsTheSongsOfAJob()
        {
            // These songs have no release id; the test only counts how many are kept.
            var items = Enumerable.Range(0, 3).Select(i => Read(Song("Album", null))).ToArray();
            var job = Job(items);

            // The licence allows one song, so the job is cut to its first item and the other two
            // keep their Unknown state.
            Worker(1).ProcessJob(job, CoverSearch);

            Assert.Equal(new[] { items[0] }, job.MediaItems);
            Assert.Equal(new[] { false, true, true }, items.Select(e => e.State == ProcessState.Unknown));
            Assert.Equal(1, job.JobProgress.ItemsAll);
            Assert.Equal(new[] { 1 }, jobsDone);
        }

        [Fact]
        public void AlbumModeGivesEveryTrackTheAlbumsResults()
        {
            string release = Guid.NewGuid().ToString();
            Row(so => so.Table_AmazonUrlInfo(), release, 0, Image("album.jpg", 500, 2000));
            // Six tracks of one album with no release id in the file; the release comes only from
            // the MusicBrainz tag proposal added below.
            var tracks = Enumerable.Range(0, 6).Select(i => Read(Song("Greatest Hits", null))).ToArray();
            foreach (var track in tracks)
            {
                // what a MusicBrainz lookup gives for the track
                var tag = new TagProposal { Source = InfoSource.MusicBrainz, Type = ReleaseType.Album, Artist = "Band", Album = "Greatest Hits" };
                tag.AddDataIntf(new ScoreRelease());
                tag.AddDataIntf(new UID(WellKnownUIDs.MB_Release, release));
                track.AddDataIntf(tag);
            }
            // A song with neither album nor release, so album mode has nothing to give it.
            var single = Read(Song(null, null));
            // A global setting; Dispose switches it off again.
            ModelSettings.Default.AlbumModeActive = true;
            var job = Job(tracks.Concat(new[] { single }).ToArray());

            Worker().ProcessJob(job, CoverSearch);

            Assert.All(tracks, track =>
            {
                Assert.Equal(ProcessState.DoneAndProposalsFound, track.State);
                var albumResult = track.Results.Single(r => r.IsAlbum);
                Assert.Equal("Greatest Hits", albumResult._TagProposal.Album);
                Assert.Equal(InfoSource.Amazon, albumResult._PictureProposal.Source);
            });
            Assert.False(single.HasResults);
            // All seven songs count as done, the single one included.
            Assert.Equal(7, job.JobProgress.ItemsDone);
        }

        [Theory]
        [InlineData(InfoSource.Deezer, 0.7)]
        [InlineData(InfoSource.Spotify, 0.7)]
        [InlineData(InfoSource.Amazon, 1.0)]
        public void AlbumsLowerTheScoreOfSomeSources(InfoSource source, double factor)
        {
            // The score function puts a picture from the given source next to a smaller Web
            // picture on the item, runs the scorer, and returns the first picture's score.
            var scorer = Worker().GetWorkerIntf<WrkScorer>(WrkScorer.ID);
            Func<IMediaItem, double> score = item =>
            {
                var result = new ScoreResult { ImageSource = source, ImageSize = 1000, ImageHW = 500 };
                item.AddDataIntf(result);
                item.AddDataIntf(new ScoreResult { ImageSource = InfoSource.Web, ImageSize = 500, ImageHW = 300 });
                scorer.Process(new JobMediaItems(), item);
                return result.ScoreValue;
            };

            // An album's score is the song's score times the factor, compared to six decimals: 0.7
            // for Deezer and Spotify, and unchanged for Amazon.
            Assert.Equal(factor * score(new MediaItemFile("song.mp3")), score(new AlbumItem { Album = "Album" }), 6);
        }
    }
}
