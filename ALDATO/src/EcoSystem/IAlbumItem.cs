/*
 * Media item that also holds an album's track items, with settable album and artist names.
 */
using System.Collections.Generic;
using ALDATO.Data;

namespace ALDATO.EcoSystem
{
    public interface IAlbumItem : IMediaItem , IDataIntfBase
    {
        string Album { get; set; }
        string Artist { get; set; }

        bool PrepareTag();

        void SetResultToTracks();

        IList<IMediaItem> AlbumTracks { get; }
    }
}
