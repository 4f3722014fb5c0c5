/*
 * Where a media item's content lives; LocalMediaFile is 0, the default.
 */
using System;

namespace ALDATO.EcoSystem
{
    public enum MediaLocationType
    {
        LocalMediaFile
      , iCloud
      , Memory
      , FilesystemAlbum
    }
}
