/*
 * Checks the iTunes connector against a library that is a temp folder named through an environment
 * variable, where each subfolder is a playlist. The constructor sets the variable before a test
 * builds an iTunesConnector or iTunesAppClass, and Dispose deletes the folder. Song writes tagged
 * MP3s into that folder. The tests then cover listing and reading playlists, saving a proposal to
 * a track backed by a file, and saving through an iTunesMediaItem made from a track alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALDATO.Data;
using ALDATO.EcoSystem;
using MediaConnector.iTunesConnector;
using Xunit;

namespace MTB.Tests.ITunes
{
    /// <summary>
    /// J4: songs come from iTunes (the stand-in, whose library is a folder made here; subfolders
    /// are playlists).
    /// </summary>
    public class iTunesConnectorTests : IDisposable
    {
        private readonly string _library = Path.Combine(Path.GetTempPath(), "itunes-" + Guid.NewGuid().ToString("N"));

        public iTunesConnectorTests()
        {
            // Set before anything reads the library; the folder name is random, so each test sees
            // only its own songs.
            Environment.SetEnvironmentVariable(iTunesLib.iTunesAppClass.LibraryFolderVariable, _library);
        }

        public void Dispose()
        {
            Directory.Delete(_library, true);
        }

        /// <summary>
        /// Writes a short MP3 (three silent MPEG frames) with tags.
        /// </summary>
        private string Song(string relativePath, string title, uint trackNum = 1, byte[] cover = null)
        {
            var path = Path.Combine(_library, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Three frames of 417 bytes each, all starting with the same four header bytes and
            // otherwise zero.
            var data = new byte[3 * 417];
            for (int f = 0; f < data.Length; f += 417)
            {
                data[f] = 0xFF; data[f + 1] = 0xFB; data[f + 2] = 0x90; data[f + 3] = 0x64;
            }
            File.WriteAllBytes(path, data);
            using (var file = TagLib.File.Create(path))
            {
                file.Tag.Title = title;
                file.Tag.Performers = new[] { "Artist" };
                file.Tag.Album = "Album";
                file.Tag.Year = 1999;
                file.Tag.Track = trackNum;
                if (cover != null)
                    file.Tag.Pictures = new TagLib.IPicture[] { new TagLib.Picture(new TagLib.ByteVector(cover)) { Type = TagLib.PictureType.FrontCover } };
                file.Save();
            }
            return path;
        }

        [Fact]
        public void PlaylistsAreFilledWithTheirTracksAndTags()
        {
            // 32 songs in playlist "Mix", one in its sub playlist "Best" (so in both), one that
            // disappears after iTunes has listed it.
            for (uint i = 1; i <= 32; i++)
                Song($"Mix/{i:00}.mp3", "Song " + i, i);
            // Best is a subfolder of Mix, so Top is listed in both playlists; it is also the only
            // song with a cover.
            Song("Mix/Best/Top.mp3", "Top", 1, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            var gone = Song("Mix/Gone.mp3", "Gone");
            var connector = new iTunesConnector();
            connector.ConnectToITunes();
            // Deleted after ConnectToITunes has listed it, so the filled containers have to drop
            // it: 32 songs plus Top make the 33 in Mix.
            File.Delete(gone);
            var progress = new List<double>();

            var containers = connector.GetMediaItemContainersFilled(progress.Add).ToList();

            // The parent playlist comes first, then its sub playlist.
            Assert.Equal(new[] { "Mix", "Best" }, containers.Select(c => c.Name));
            var mix = containers[0].MediaItems.ToList();
            Assert.Equal(33, mix.Count);
            var first = (iTunesMediaFile)mix[0];
            Assert.Equal(new object[] { "Song 1", "Artist", "Album", 1999u, 1u },
                new object[] { first._TagCurrent.Title, first._TagCurrent.Artist, first._TagCurrent.Album, first._TagCurrent.Year, first._TagCurrent.TrackNum });
            // Both containers hold the same object for Top, not two copies.
            Assert.Same(mix.Single(m => m._TagCurrent.Title == "Top"), containers[1].MediaItems.Single());
            // Progress never goes down and ends between 0.95 and 1.0.
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.InRange(progress.Last(), 0.95, 1.0);

            // What the "without cover" choice reads: the file's own data.
            var top = (iTunesMediaFile)containers[1].MediaItems.Single();
            // ReadMediaInfos reads the file itself, so only Top, which was written with a cover,
            // has an original picture.
            first.ReadMediaInfos();
            top.ReadMediaInfos();
            Assert.True(first.MediaInfosRead);
            Assert.Equal("Song 1", first._TagOriginal.Title);
            Assert.False(first._PictureOriginal.HasPicture);
            Assert.True(top._PictureOriginal.HasPicture);
        }

        [Fact]
        public void SavingAProposalWritesTheFileAndITunesRereadsIt()
        {
            var path = Song("Old.mp3", "Old");
            // The library holds only this song, so Tracks[1] is it.
            var track = (iTunesLib.IITFileOrCDTrack)new iTunesLib.iTunesAppClass().LibraryPlaylist.Tracks[1];
            var item = new iTunesMediaFile(track);
            item.ReadMediaInfos();

            item.SaveProposals(new IDataIntfBase[] { new TagProposal { Title = "New", UseTitle = true } });

            using (var file = TagLib.File.Create(path))
                Assert.Equal("New", file.Tag.Title);
            // The track's name changes too, so iTunes reread the file after it was written.
            Assert.Equal("New", track.Name);
        }

        [Fact]
        public void AnITunesOnlyItemKeepsTheSavedTagAsItsOriginalAndLeavesNoTemporaryFile()
        {
            var path = Song("Cloud.mp3", "Old");
            // Built as an iTunesMediaItem rather than an iTunesMediaFile.
            var item = new iTunesMediaItem(new iTunesLib.iTunesAppClass().LibraryPlaylist.Tracks[1]);
            // The tmp*.tmp files present before saving; the list afterwards has to be identical.
            var tempFiles = Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp");

            item.SaveProposals(new IDataIntfBase[] { new TagProposal { Title = "New", UseTitle = true },
                new PictureProposal { Type = PictureType.CoverFront, PictureData = new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, UsePicture = true } });

            // The saved title becomes the item's original tag.
            Assert.Equal("New", item._TagOriginal.Title);
            Assert.Equal(tempFiles, Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp"));
            // The picture reaches the file on disk as the only picture, with the exact bytes
            // given.
            using (var file = TagLib.File.Create(path))
                Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, file.Tag.Pictures.Single().Data.Data);
        }
    }
}
