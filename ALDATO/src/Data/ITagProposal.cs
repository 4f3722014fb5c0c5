using System;

namespace ALDATO.Data
{
    /// <summary>
    /// Tag values proposed by a source; each UseX flag says whether this proposal supplies that
    /// field.
    /// </summary>
    public interface ITagProposal : IDataIntfBase
    {
        Boolean UseTitle { get; set; }// Gibts Title Informationen bei diesem Work-Element
        string Title { get; }


        Boolean UseArtist { get; set; }// Gibts Artist Informationen bei diesem Work-Element
        string Artist { get; }


        Boolean UseAlbum { get; set; }// Gibts Album Informationen bei diesem Work-Element
        string Album { get; }

        Boolean UseYear { get; set; }
        /// <summary>
        /// Null when the source gives no year.
        /// </summary>
        Nullable<UInt32> Year { get; }

        Boolean UseTrackNum { get; set; }
        Nullable<UInt32> TrackNum { get; }

        Boolean UseTrackCount { get; set; }
        Nullable<UInt32> TrackCount { get; }

        Boolean UseGenre { get; set; }// Gibts Genre Informationen bei diesem Work-Element
        string Genre { get; }


        Boolean UseComments { get; set; }// Gibts Comments Informationen bei diesem Work-Element
        string Comments { get; set; }

        Boolean UseLyrics { get; set; }// Gibts Lyrics Informationen bei diesem Work-Element
        string Lyrics { get; set; }

        /// <summary>
        /// Null when the length is unknown.
        /// </summary>
        Nullable<TimeSpan> Duration { get; } // How long is the track?

        InfoSource Source { get; }
        Nullable<ReleaseType> Type { get; }
        /// <summary>
        /// Combined artist, title and album text.
        /// </summary>
        string ArtTitAlb { get; }
        /// <summary>
        /// Tells album proposals apart from single track ones; ResultComparer uses the same split
        /// on results.
        /// </summary>
        bool IsAlbum { get; }

        IScoreRelease _ScoreRelease { get; }
    }

}
