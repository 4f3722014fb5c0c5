using System.Collections.Generic;
using System.Linq;
using ALDATO.Data;
using ALDATO.EcoSystem;
using Logging;
using ToolBox;
using ToolBox.Generics;

namespace ALDATO.EcoSystem
{
    public partial class ProcessWorker : IProcessWorker
    {
        /// <summary>
        /// Yields each file item with a non-null CoverImages once per data object name; the cast
        /// throws for an item that is not an album.
        /// </summary>
        public IEnumerable<IAlbumItem> Albums
        {
            get
            {
                var fileNameFound = new List<string>();
                foreach (IMediaItem mediaItem in mediaItemsFile)
                {
                    if (mediaItem.CoverImages == null)
                    {
                        continue;
                    }
                    // Each item's data object must be non-null here, or ToString throws.
                    string fileName = ((IDataIntf)mediaItem).GetDataObject().ToString();
                    // A list lookup makes this quadratic in the number of items; the first item
                    // for a name wins.
                    if (fileNameFound.Contains(fileName))
                    {
                        continue;
                    }
                    fileNameFound.Add(fileName);
                    yield return (IAlbumItem)mediaItem;
                }
            }
        }
    }
}
