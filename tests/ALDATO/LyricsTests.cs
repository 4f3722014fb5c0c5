using System;
using ALDATO.Data;
using ALDATO.EcoSystem;
using Xunit;

namespace MTB.Tests.ALDATO
{
    /// <summary>
    /// The lyrics job: lyrics saved into a song file through SaveProposals come back when the file
    /// is read again, and the other tag fields stay.
    /// </summary>
    public class LyricsTests : IDisposable
    {
        readonly SongFiles songs = new SongFiles();

        public void Dispose()
        {
            songs.Dispose();
        }

        [Theory]
        [InlineData(".mp3")]
        [InlineData(".m4a")]
        public void SavedLyricsAreReadBackFromTheFile(string ext)
        {
            string path = songs.Make(ext);
            var item = SongFiles.Read(path);
            Assert.Null(item._TagCurrent.Lyrics);

            item.SaveProposals(new IDataIntfBase[] { new TagProposal { Lyrics = "Line one\nLine two", UseLyrics = true } });

            var reread = SongFiles.Read(path);
            Assert.Equal("Line one\nLine two", reread._TagCurrent.Lyrics);
            Assert.Equal("Title", reread._TagCurrent.Title);
        }
    }
}
