/*
 * Tests of the ALDATO data model that run in memory without song files. They cover a result's
 * object graph surviving SerializationContext both with and without image bytes, and UseProposals
 * copying only the fields whose Use flags are set. They also check the order and ownership of an
 * item's Results, AlbumItem.PrepareTag accepting an album only when enough tracks agree, and
 * WrkScorer weighting sources, release types and countries. NewResult builds the small results
 * that the ordering test hands to a single item.
 */
using System;
using System.IO;
using System.Linq;
using ALDATO.Data;
using ALDATO.EcoSystem;
using ALDATO.Worker;
using Xunit;

namespace MTB.Tests.ALDATO
{
    public class DataModelTests
    {
        /// <summary>
        /// Builds a Result holding a TagProposal, an optional one-byte front cover and a
        /// ScoreResult. Only source, isAlbum and score vary, so the ordering test can show how each
        /// of them moves a result in item.Results.
        /// </summary>
        static Result NewResult(InfoSource source, double score, bool isAlbum = false, bool withPicture = true)
        {
            var result = new Result();
            result.AddDataIntf(new TagProposal { Source = source, IsAlbum = isAlbum });
            if (withPicture)
                result.AddDataIntf(new PictureProposal(PictureType.CoverFront, new byte[] { 1 }, source, null));
            result.AddDataIntf(new ScoreResult { ScoreValue = score });
            return result;
        }

        [Fact]
        public void ProposalGraphSurvivesWriteAndRead()
        {
            var tag = new TagProposal { Title = "T", Year = 1999, Duration = TimeSpan.FromSeconds(61), Type = ReleaseType.EP, Source = InfoSource.MusicBrainz, UseTitle = true };
            // The tag and its release UID point at each other, so the round trip has to rebuild a
            // cycle and not just a tree.
            var uid = new UID(WellKnownUIDs.MB_Release, "r1");
            uid.AddDataIntf(tag);
            tag.AddDataIntf(uid);
            tag.AddDataIntf(new ScoreRelease { ScoreValue = 0.25, IsOriginal = false, Date = new DateTime(1999, 5, 1) });
            var picture = new PictureProposal(PictureType.CoverFront, new byte[] { 7, 8 }, InfoSource.Deezer, "http://127.0.0.1/p.jpg") { UsePicture = true };
            picture.AddDataIntf(new WebLink(InfoSource.Deezer, "http://127.0.0.1/page"));
            picture.AddDataIntf(tag);
            var result = new Result();
            // ImageRatio 1.5 is expected to read back as ImageRatioDev 0.5, its distance from a
            // square ratio of 1.
            result.AddDataIntfs(new object[] { tag, picture, new ScoreResult { ImageSize = 2048, ImageSource = InfoSource.Deezer, ImageRatio = 1.5 } });

            // The same graph is written twice: once with picture bytes stored and once without
            // them.
            foreach (bool storeImages in new[] { true, false })
            {
                var stream = new MemoryStream();
                SerializationContext.SerializeObjects(new[] { result }, stream, null, null, storeImages);
                stream.Position = 0;
                var read = (IResult)SerializationContext.DeserializeObjects(stream, null, null).Single();

                var readTag = read._TagProposal;
                // UseAlbum was never set, so it is expected to read back as false.
                Assert.Equal(new object[] { "T", 1999u, TimeSpan.FromSeconds(61), ReleaseType.EP, InfoSource.MusicBrainz, true, false },
                    new object[] { readTag.Title, readTag.Year, readTag.Duration, readTag.Type, readTag.Source, readTag.UseTitle, readTag.UseAlbum });
                Assert.Equal(new object[] { 0.25, false, new DateTime(1999, 5, 1) },
                    new object[] { readTag._ScoreRelease.ScoreValue, readTag._ScoreRelease.IsOriginal, readTag._ScoreRelease.Date });
                Assert.Equal("r1", readTag.GetUIDIntfs(WellKnownUIDs.MB_Release).Single().Value);
                // Picture bytes come back only when storeImages was true; every other field is
                // checked in both passes.
                Assert.Equal(storeImages ? new byte[] { 7, 8 } : null, read._PictureProposal.PictureData);
                Assert.Equal("http://127.0.0.1/page", read._WebLinks.Single().Url);
                Assert.Same(readTag, read._PictureProposal._TagProposal);
                Assert.Equal(new object[] { 2048L, InfoSource.Deezer, 0.5 },
                    new object[] { read._ScoreResult.ImageSize, read._ScoreResult.ImageSource, read._ScoreResult.ImageRatioDev });
            }
        }

        [Fact]
        public void UseProposalsCopiesOnlyFieldsMarkedForUse()
        {
            var item = new MediaItemFile("song.mp3") { _TagCurrent = new TagWriteable { Title = "Old", Artist = "Old Artist", Year = 1990 } };

            // UseTitle and UseYear are set but UseArtist is not, and the picture lacks UsePicture.
            // Title and year should change, while the artist and the picture should stay as they
            // are.
            item.UseProposals(new IDataIntfBase[]
            {
                new TagProposal { Title = "New", Artist = "New Artist", Year = 2000, UseTitle = true, UseYear = true },
                new PictureProposal(PictureType.CoverFront, new byte[] { 1 }, InfoSource.Amazon, null),
            });

            // Year is compared as 2000u because the tag holds it unsigned.
            Assert.Equal(new object[] { "New", "Old Artist", 2000u }, new object[] { item._TagCurrent.Title, item._TagCurrent.Artist, item._TagCurrent.Year });
            Assert.Null(item._PictureCurrent);

            // The same kind of picture with UsePicture set is now taken into _PictureCurrent.
            item.UseProposals(new[] { new PictureProposal(PictureType.CoverFront, new byte[] { 2 }, InfoSource.Amazon, null) { UsePicture = true } });
            Assert.Equal(new byte[] { 2 }, item._PictureCurrent.PictureData);
        }

        [Fact]
        public void ResultsHideFileProposalsAndPutAlbumsThenBestScoresFirst()
        {
            var item = new MediaItemFile("song.mp3");
            item.AddDataIntfs(new object[]
            {
                NewResult(InfoSource.OriginalFile, 1.0),
                NewResult(InfoSource.OriginalFile, 1.0, withPicture: false),
                NewResult(InfoSource.Discogs, 0.9),
                NewResult(InfoSource.MusicBrainz, 0.1, isAlbum: true),
                NewResult(InfoSource.Web, 0.2),
                NewResult(InfoSource.Lastfm, 0.5, isAlbum: true, withPicture: false),
            });

            // Both OriginalFile results are hidden, with or without a picture. Albums come first
            // (Lastfm 0.5, then MusicBrainz 0.1), then the others by falling score (Discogs 0.9,
            // Web 0.2). A missing picture does not lower the Lastfm album.
            Assert.Equal(new[] { 0.5, 0.1, 0.9, 0.2 }, item.Results.Select(r => r.ScoreValue));
            // Adding a result to an item sets the item as the result's Owner.
            Assert.All(item.Results, r => Assert.Same(item, r.Owner));
        }

        [Theory]
        [InlineData(6, true)]
        [InlineData(5, false)]
        public void AlbumIsTakenOnlyWhenEnoughTracksAgree(int agreeing, bool expected)
        {
            var album = new AlbumItem { Album = "Greatest Hits!" };
            // Eight tracks are built. The first `agreeing` share the album "Greatest Hits" and
            // release id rel-1, and each other track gets its own album and release id. Six of
            // eight is enough and five of eight is not.
            for (int i = 0; i < 8; i++)
            {
                var track = new MediaItemFile("track" + i + ".mp3");
                var tag = new TagProposal { Source = InfoSource.MusicBrainz, Type = ReleaseType.Album, Artist = "Band", Album = i < agreeing ? "Greatest Hits" : "Other " + i };
                var uid = new UID(WellKnownUIDs.MB_Release, "rel-" + (i < agreeing ? "1" : i.ToString()));
                tag.AddDataIntf(uid);
                track.AddDataIntf(tag);
                album.AlbumTracks.Add(track);
            }

            Assert.Equal(expected, album.PrepareTag());

            // On success the artist and the agreed release UID move to the album; on failure
            // neither does.
            Assert.Equal(expected ? "Band" : null, album.Artist);
            Assert.Equal(expected ? new[] { "rel-1" } : new string[0], album.GetUIDIntfs(WellKnownUIDs.MB_Release).Select(u => u.Value));
        }

        [Fact]
        public void ScorerWeighsEverySourceAndReleaseType()
        {
            var item = new MediaItemFile("song.mp3");
            foreach (InfoSource source in Enum.GetValues(typeof(InfoSource)))
                item.AddDataIntf(new ScoreResult { ImageSource = source, ImageSize = 1000 });
            foreach (ReleaseType type in Enum.GetValues(typeof(ReleaseType)))
                item.AddDataIntf(new ScoreRelease { Type = type });
            var german = new ScoreRelease { Country = "DE" };
            var american = new ScoreRelease { Country = "US" };
            item.AddDataIntf(german);
            item.AddDataIntf(american);

            // The scorer is built with null and run with an empty job; it must return Success over
            // all of these entries.
            Assert.Equal(ProceedingResult.Success, new WrkScorer(null).Process(new JobMediaItems(), item));

            var scores = item.GetDataIntfs<ScoreResult>().ToDictionary(s => s.ImageSource.Value, s => s.ScoreValue);
            // Data taken from the file itself gets a score of 0.
            Assert.Equal(0.0, scores[InfoSource.OriginalFile]);
            Assert.True(scores[InfoSource.Discogs] > scores[InfoSource.Bandcamp]);
            // A release from DE scores above one from US.
            Assert.True(german.ScoreValue > american.ScoreValue);
        }
    }
}
