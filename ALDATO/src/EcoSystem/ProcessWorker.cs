using System.Collections.Generic;
using System.Linq;
using ALDATO.Data;
using ALDATO.EcoSystem;
using Logging;
using ToolBox;

namespace ALDATO.EcoSystem
{
    public partial class ProcessWorker : IProcessWorker
    {
        /// <summary>
        /// Yields one album per album name of the running job's items, holding every item of that
        /// name; items without an album name are left out.
        /// </summary>
        public IEnumerable<IAlbumItem> Albums
        {
            get
            {
                var albumNamesFound = new List<string>();
                foreach (IMediaItem mediaItem in mediaItemsFile)
                {
                    if (string.IsNullOrEmpty(AlbumName(mediaItem)))
                    {
                        continue;
                    }
                    string albumName = AlbumName(mediaItem);
                    // A list lookup makes this quadratic in the number of items; the first item
                    // for a name wins.
                    if (albumNamesFound.Contains(albumName))
                    {
                        continue;
                    }
                    albumNamesFound.Add(albumName);
                    yield return NewAlbumItem(albumName, mediaItemsFile.Where(e => AlbumName(e) == albumName));
                }
            }
        }
    }
}
