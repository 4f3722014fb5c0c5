// Stands in for a track's artwork of the iTunes COM type library (IITArtwork): one picture
// embedded in the track's file, found by its 1-based position.
namespace iTunesLib
{
    internal class LibraryArtwork : IITArtwork
    {
        private readonly LibraryFile _file;
        private readonly int _index;

        public LibraryArtwork(LibraryFile file, int index)
        {
            _file = file;
            _index = index;
        }

        private TagLib.IPicture Picture
        {
            get { return _file.Tag.Pictures[_index - 1]; }
        }

        public ITArtworkFormat Format
        {
            get
            {
                switch (Picture.MimeType?.ToLowerInvariant())
                {
                    case "image/jpeg":
                    case "image/jpg":
                        return ITArtworkFormat.ITArtworkFormatJPEG;
                    case "image/png":
                        return ITArtworkFormat.ITArtworkFormatPNG;
                    case "image/bmp":
                        return ITArtworkFormat.ITArtworkFormatBMP;
                    default:
                        return ITArtworkFormat.ITArtworkFormatUnknown;
                }
            }
        }

        public void SaveArtworkToFile(string filePath)
        {
            System.IO.File.WriteAllBytes(filePath, Picture.Data.Data);
        }

        /// <summary>
        /// Replaces the picture's data with the file's, keeping its picture type.
        /// </summary>
        public void SetArtworkFromFile(string filePath)
        {
            _file.WritePictures(pictures => pictures[_index - 1] = new TagLib.Picture(filePath) { Type = pictures[_index - 1].Type });
        }

        public void Delete()
        {
            _file.WritePictures(pictures => pictures.RemoveAt(_index - 1));
        }
    }
}
