using ALDATO.EcoSystem;

namespace MTBGUI.Panels.SearchLyricsPanel
{
    /// <summary>
    /// A song in the lyrics list with the lyrics being edited; the song itself changes only when
    /// they are saved.
    /// </summary>
    public class LyricsItem
    {
        public IMediaItem MediaItem { get; set; }

        public string Lyrics { get; set; }
    }
}
