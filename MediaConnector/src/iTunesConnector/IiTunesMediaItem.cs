/*
 * A media item from the iTunes connector, with a settable Use flag.
 */
using ALDATO.EcoSystem;

namespace MediaConnector.iTunesConnector
{
    public interface IiTunesMediaItem :IMediaItem
    {
        bool Use { get; set; }
    }
}
