// Stands in for a file track of the iTunes COM type library (IITTrack / IITFileOrCDTrack):
// one file of the library folder, as taken from one playlist. Fields are the file's tags
// (TagLib#); setting a field writes it into the file.
using System.Linq;

namespace iTunesLib
{
    internal class LibraryTrack : IITFileOrCDTrack
    {
        private readonly LibraryFile _file;

        public LibraryTrack(LibraryFile file, int index)
        {
            _file = file;
            Index = index;
        }

        public ITTrackKind Kind
        {
            get { return ITTrackKind.ITTrackKindFile; }
        }

        public int TrackDatabaseID
        {
            get { return _file.DatabaseID; }
        }

        public int Index { get; }

        public string Location
        {
            get { return _file.Path; }
        }

        /// <summary>
        /// Like iTunes, a file without title shows its file name.
        /// </summary>
        public string Name
        {
            get { return string.IsNullOrEmpty(_file.Tag.Title) ? System.IO.Path.GetFileNameWithoutExtension(_file.Path) : _file.Tag.Title; }
            set { _file.Write(tag => tag.Title = value); }
        }

        public string Artist
        {
            get { return _file.Tag.JoinedPerformers; }
            set { _file.Write(tag => tag.Performers = new[] { value }); }
        }

        public string Album
        {
            get { return _file.Tag.Album; }
            set { _file.Write(tag => tag.Album = value); }
        }

        public string Genre
        {
            get { return _file.Tag.JoinedGenres; }
            set { _file.Write(tag => tag.Genres = new[] { value }); }
        }

        public string Comment
        {
            get { return _file.Tag.Comment; }
            set { _file.Write(tag => tag.Comment = value); }
        }

        public int Year
        {
            get { return (int)_file.Tag.Year; }
            set { _file.Write(tag => tag.Year = (uint)value); }
        }

        public int TrackNumber
        {
            get { return (int)_file.Tag.Track; }
            set { _file.Write(tag => tag.Track = (uint)value); }
        }

        public int TrackCount
        {
            get { return (int)_file.Tag.TrackCount; }
            set { _file.Write(tag => tag.TrackCount = (uint)value); }
        }

        /// <summary>
        /// The pictures in the file, in their order.
        /// </summary>
        public IITArtworkCollection Artwork
        {
            get { return new ArtworkCollection(_file.Tag.Pictures.Select((picture, i) => (IITArtwork)new LibraryArtwork(_file, i + 1))); }
        }

        /// <summary>
        /// Adds the picture file as front cover behind the others.
        /// </summary>
        public IITArtwork AddArtworkFromFile(string filePath)
        {
            _file.WritePictures(pictures => pictures.Add(new TagLib.Picture(filePath) { Type = TagLib.PictureType.FrontCover }));
            return new LibraryArtwork(_file, _file.Tag.Pictures.Length);
        }

        public void UpdateInfoFromFile()
        {
            _file.Refresh();
        }
    }
}
