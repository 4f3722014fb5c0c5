/*
 * Read-only view of a media file's path parts, its size and an icon bitmap; FileSize is a string,
 * not a number.
 */
using System;
using System.Drawing;

namespace ALDATO.Data
{
    public interface IMediaFile : IDataIntfBase
    {

        #region file
        String FilePath { get; }
        String FileName { get; } // --> Path
        String FileExtension { get; } // ToLower!!! --> Path
        String FileSize { get; }
        #endregion file
        #region icon
        Bitmap FileIcon { get; }
        #endregion icon
    }
}
