/*
 * Tests of MediaItemFile against real .mp3 and .m4a files that SongFiles writes into its Folder.
 * xUnit creates a new class instance for each test and disposes it afterwards, so every test gets
 * fresh files. The tests cover reading the tag, cover and release id, and saving proposals with a
 * backup of the original that RestoreOriginalData brings back. They also cover deleting private
 * data and then all tags, turning an unreadable file into errors of its item, and the file-name
 * filter.
 */
using System;
using System.IO;
using System.Linq;
using ALDATO.Data;
using ALDATO.EcoSystem;
using Xunit;
using static MTB.Tests.ALDATO.SongFiles;

namespace MTB.Tests.ALDATO
{
    public class MediaItemFileTests : IDisposable
    {
        readonly SongFiles songs = new SongFiles();

        public void Dispose()
        {
            songs.Dispose();
        }

        [Theory]
        [InlineData(".mp3")]
        [InlineData(".m4a")]
        public void ReadsTagCoverAndReleaseId(string ext)
        {
            // By default Make writes a tagged file with the values asserted below, the cover Jpeg1
            // and the release id SongFiles.ReleaseId.
            var item = Read(songs.Make(ext));

            var original = item._TagOriginal;
            Assert.Equal(InfoSource.OriginalFile, original.Source);
            Assert.Equal(new object[] { "Title", "Artist", "Album", 2001u, 3u, 12u },
                new object[] { original.Title, original.Artist, original.Album, original.Year, original.TrackNum, original.TrackCount });
            Assert.True(original._ScoreRelease.IsOriginal);
            Assert.Equal("Album", item._TagCurrent.Album);
            Assert.Equal(PictureType.CoverFront, item._PictureOriginal.Type);
            Assert.Equal(SongFiles.Jpeg1, item._PictureCurrent.PictureData);
            var uid = item.GetUIDIntfs(WellKnownUIDs.MB_Release).Single();
            Assert.Equal(SongFiles.ReleaseId, uid.Value);
            // The release UID read from the file links back to the original tag proposal.
            Assert.Same(original, uid.GetDataIntf<ITagProposal>());
            // A freshly made file holds no backup, and reading it produces no results.
            Assert.False(item.HasOriginalData);
            Assert.Empty(item.Results);
        }

        [Theory]
        [InlineData(".mp3", true)]
        [InlineData(".m4a", true)]
        [InlineData(".mp3", false)]
        public void SaveWritesProposalsAndBacksUpOriginalWhichRestoreBringsBack(string ext, bool tagged)
        {
            // When tagged is false the file starts without a tag, so the restore below must bring
            // back the empty values.
            string path = songs.Make(ext, tagged);
            var item = Read(path);
            // Artist lacks UseArtist, so it must not reach the file.
            var tag = new TagProposal { Title = "New Title", Album = "New Album", Artist = "Not used", UseTitle = true, UseAlbum = true, Source = InfoSource.MusicBrainz };
            var picture = new PictureProposal(PictureType.CoverFront, SongFiles.Jpeg2, InfoSource.CoverArtArchive, "http://127.0.0.1/c.jpg") { UsePicture = true };

            item.SaveProposals(new IDataIntfBase[] { tag, picture });

            Assert.Equal(ProcessState.Saved, item.State);
            var saved = Read(path);
            Assert.True(saved.HasOriginalData);
            // After saving, _TagOriginal shows what is now in the file: the new title and album,
            // with the artist as it was before (null when the file was untagged).
            Assert.Equal(new[] { "New Title", tagged ? "Artist" : null, "New Album" },
                new[] { saved._TagOriginal.Title, saved._TagOriginal.Artist, saved._TagOriginal.Album });
            Assert.Equal(SongFiles.Jpeg2, saved._PictureOriginal.PictureData);

            // The first save stored the file's earlier tag and cover as a backup, which this call
            // writes back.
            Assert.True(saved.RestoreOriginalData());

            var restored = Read(path);
            Assert.Equal(new[] { tagged ? "Title" : null, tagged ? "Album" : null },
                new[] { restored._TagOriginal.Title, restored._TagOriginal.Album });
            Assert.Equal(tagged ? (uint?)2001 : null, restored._TagOriginal.Year);
            Assert.Equal(tagged ? SongFiles.Jpeg1 : null, restored._PictureOriginal.PictureData);
        }

        [Theory]
        [InlineData(".mp3")]
        [InlineData(".m4a")]
        public void DeletesPrivateDataThenAllTags(string ext)
        {
            string path = songs.Make(ext);
            var item = Read(path);
            item.SaveProposals(new[] { new TagProposal { Title = "New Title", UseTitle = true } });
            var stream = new MemoryStream();
            // A Discogs UID is serialized without images and stored as a private frame; the next
            // read turns it into a UID of the item.
            SerializationContext.SerializeObjects(new[] { new UID(WellKnownUIDs.DiscogsRelease, "42") }, stream, null, null, false);
            Assert.True(item.SavePrivateData(PrivateFrameIdents.UIDs, stream.ToArray()));

            var saved = Read(path);
            Assert.True(saved.HasOriginalData);
            Assert.Equal("42", saved.GetUIDIntfs(WellKnownUIDs.DiscogsRelease).Single().Value);

            // This removes the backup and the private UIDs but keeps the saved title and cover.
            Assert.True(saved.DeletePrivateDatas());
            var cleaned = Read(path);
            Assert.False(cleaned.HasOriginalData);
            Assert.Empty(cleaned.GetUIDIntfs(WellKnownUIDs.DiscogsRelease));
            Assert.Equal("New Title", cleaned._TagOriginal.Title);
            Assert.True(cleaned._PictureOriginal.HasPicture);
            // The file is opened directly to check that no private id remains: as an Apple dash
            // box under MeanAppletag for MP4, or as an ID3v2 private frame otherwise.
            using (var file = TagLib.File.Create(path))
                Assert.All(PrivateFrameIdents.IDs, id => Assert.Null(file is TagLib.Mpeg4.File
                    ? ((TagLib.Mpeg4.AppleTag)file.GetTag(TagLib.TagTypes.Apple)).GetDashBox(PrivateFrameIdents.MeanAppletag, id)
                    : (object)TagLib.Id3v2.PrivateFrame.Get((TagLib.Id3v2.Tag)file.GetTag(TagLib.TagTypes.Id3v2), id, false)));

            // This also clears the MusicBrainz release id that the file was made with.
            cleaned.DeleteAllTagInformation();
            var empty = Read(path);
            Assert.Null(empty._TagOriginal.Title);
            Assert.False(empty._PictureOriginal.HasPicture);
            Assert.Empty(empty.GetUIDIntfs(WellKnownUIDs.MB_Release));
        }

        [Fact]
        public void UnreadableFileBecomesAnErrorOfItsItem()
        {
            // Text with a .m4a extension, so the file is accepted by name but cannot be parsed.
            string path = Path.Combine(songs.Folder, "broken.m4a");
            File.WriteAllText(path, "no song");

            var item = Read(path);

            // The read error is recorded on the item instead of thrown. _TagOriginal is null, but
            // the current tag and picture exist empty.
            Assert.Single(item.Errors);
            Assert.Null(item._TagOriginal);
            Assert.Null(item._TagCurrent.Album);
            Assert.False(item._PictureCurrent.HasPicture);

            // Both delete calls fail quietly: the first returns false and the second adds a second
            // error.
            Assert.False(item.DeletePrivateDatas());
            item.DeleteAllTagInformation();
            Assert.Equal(2, item.Errors.Count());
        }

        [Theory]
        [InlineData(@"C:\Music\a.mp3", true)]
        [InlineData("b.M4A", true)]
        [InlineData("c.avi", false)]
        [InlineData("d", false)]
        public void AddsOnlySongFormats(string fileName, bool expected)
        {
            // Extensions match regardless of case and full paths are allowed, while a name without
            // an extension is refused.
            Assert.Equal(expected, MediaItemFileBase.CanHandleFileFormat(fileName));
        }
    }
}
