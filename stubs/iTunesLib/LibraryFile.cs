// Stands in for the iTunes library database entry of one file: the track's data as iTunes last
// read it from the file (with TagLib#). Changes are written into the file at once;
// Refresh (IITFileOrCDTrack.UpdateInfoFromFile) reads the file again.
using System;
using System.Linq;

namespace iTunesLib
{
    internal class LibraryFile
    {
        private TagLib.File _tagFile;

        public LibraryFile(string path, int databaseID)
        {
            Path = path;
            DatabaseID = databaseID;
        }

        public string Path { get; }

        public int DatabaseID { get; }

        /// <summary>
        /// The tag as last read; read from the file on first use. Throws when the file is gone
        /// or cannot be read.
        /// </summary>
        public TagLib.Tag Tag
        {
            get
            {
                lock (this)
                {
                    if (_tagFile == null)
                        Refresh();
                    return _tagFile.Tag;
                }
            }
        }

        public void Refresh()
        {
            lock (this)
            {
                using (var file = TagLib.File.Create(Path))
                    _tagFile = file;
            }
        }

        /// <summary>
        /// Changes the tag in the file as it is now and keeps the result.
        /// </summary>
        public void Write(Action<TagLib.Tag> change)
        {
            lock (this)
            {
                using (var file = TagLib.File.Create(Path))
                {
                    change(file.Tag);
                    file.Save();
                    _tagFile = file;
                }
            }
        }

        /// <summary>
        /// Changes the list of pictures in the file.
        /// </summary>
        public void WritePictures(Action<System.Collections.Generic.List<TagLib.IPicture>> change)
        {
            Write(tag =>
            {
                var pictures = tag.Pictures.ToList();
                change(pictures);
                tag.Pictures = pictures.ToArray();
            });
        }
    }
}
