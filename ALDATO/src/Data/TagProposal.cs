/*
 * Holds one source's proposed tag values, each with a Use flag that marks whether it is taken
 * over, plus duration, source, release type and an album flag. Copy and CopyFrom duplicate the
 * fields. Serialize and Deserialize store them after the base list of attached indexes in one
 * fixed order: six strings, five nullable values as invariant text, source, album flag, and then
 * the nine Use flags.
 */
using System;

namespace ALDATO.Data
{
    /// <summary>
    /// Tag values proposed by one source; workers and connectors fill the fields, the Use flags
    /// tell which of them UseProposals takes over.
    /// </summary>
    public class TagProposal : DataIntfBase, ITagProposal
    {
        public bool UseTitle { get; set; }
        public string Title { get; set; }
        public bool UseArtist { get; set; }
        public string Artist { get; set; }
        public bool UseAlbum { get; set; }
        public string Album { get; set; }
        public bool UseYear { get; set; }
        /// <summary>
        /// Null means unknown; the file reader turns a year of zero into null.
        /// </summary>
        public uint? Year { get; set; }
        public bool UseTrackNum { get; set; }
        public uint? TrackNum { get; set; }
        public bool UseTrackCount { get; set; }
        public uint? TrackCount { get; set; }
        public bool UseGenre { get; set; }
        public string Genre { get; set; }
        public bool UseComments { get; set; }
        public string Comments { get; set; }
        public bool UseLyrics { get; set; }
        public string Lyrics { get; set; }

        public TimeSpan? Duration { get; set; }
        public InfoSource Source { get; set; }
        public ReleaseType? Type { get; set; }
        public bool IsAlbum { get; set; }

        /// <summary>
        /// Joins artist, title and album with single spaces; a null field gives an empty part, so
        /// all three null give two spaces.
        /// </summary>
        public string ArtTitAlb
        {
            get { return string.Format("{0} {1} {2}", Artist, Title, Album); }
        }

        /// <summary>
        /// The first attached IScoreRelease, or null when none is attached.
        /// </summary>
        public IScoreRelease _ScoreRelease
        {
            get { return GetDataIntf<IScoreRelease>(false); }
        }

        /// <summary>
        /// Field by field copy; the attached data interfaces only when copyDataIntfs is set.
        /// </summary>
        public static TagProposal Copy(ITagProposal source, bool copyDataIntfs)
        {
            // A new object starts with no attached interfaces; CopyFrom copies only the fields.
            var r = new TagProposal();
            r.CopyFrom(source);
            // The attached objects are shared, not cloned, and AddDataIntf skips any that are
            // already present.
            if (copyDataIntfs)
                r.AddDataIntfs(source.GetDataIntfs<object>());
            return r;
        }

        /// <summary>
        /// Copies every field and Use flag but no attached data interfaces; a null source throws on
        /// the first access.
        /// </summary>
        public void CopyFrom(ITagProposal source)
        {
            UseTitle = source.UseTitle; Title = source.Title;
            UseArtist = source.UseArtist; Artist = source.Artist;
            UseAlbum = source.UseAlbum; Album = source.Album;
            UseYear = source.UseYear; Year = source.Year;
            UseTrackNum = source.UseTrackNum; TrackNum = source.TrackNum;
            UseTrackCount = source.UseTrackCount; TrackCount = source.TrackCount;
            UseGenre = source.UseGenre; Genre = source.Genre;
            UseComments = source.UseComments; Comments = source.Comments;
            UseLyrics = source.UseLyrics; Lyrics = source.Lyrics;
            Duration = source.Duration;
            Source = source.Source;
            Type = source.Type;
            IsAlbum = source.IsAlbum;
        }

        public override void Serialize(SerializationContext context)
        {
            base.Serialize(context);
            context.Writer.Write(Title);
            context.Writer.Write(Artist);
            context.Writer.Write(Album);
            context.Writer.Write(Genre);
            context.Writer.Write(Comments);
            context.Writer.Write(Lyrics);
            // Nullable numbers, duration and type go through WriteValue, so null stays null;
            // ReadValue parses the duration back with TimeSpan.Parse.
            WriteValue(context, Year);
            WriteValue(context, TrackNum);
            WriteValue(context, TrackCount);
            WriteValue(context, Duration);
            WriteValue(context, Type);
            context.Writer.Write(Source);
            context.Writer.Write(IsAlbum);
            // The nine Use flags are written last, in this array order; Deserialize reads them in
            // the same order, so adding a field means changing both methods.
            foreach (bool use in new[] { UseTitle, UseArtist, UseAlbum, UseYear, UseTrackNum, UseTrackCount, UseGenre, UseComments, UseLyrics })
                context.Writer.Write(use);
        }

        public override void Deserialize(SerializationContext context)
        {
            base.Deserialize(context);
            Title = context.Reader.Read<string>();
            Artist = context.Reader.Read<string>();
            Album = context.Reader.Read<string>();
            Genre = context.Reader.Read<string>();
            Comments = context.Reader.Read<string>();
            Lyrics = context.Reader.Read<string>();
            // ReadValue returns null for a null string; otherwise Convert.ChangeType parses the
            // text with the invariant culture.
            Year = ReadValue<uint>(context);
            TrackNum = ReadValue<uint>(context);
            TrackCount = ReadValue<uint>(context);
            Duration = ReadValue<TimeSpan>(context);
            Type = ReadValue<ReleaseType>(context);
            Source = context.Reader.Read<InfoSource>();
            IsAlbum = context.Reader.Read<bool>();
            // The Use flags follow the album flag, in the order of the array in Serialize.
            UseTitle = context.Reader.Read<bool>();
            UseArtist = context.Reader.Read<bool>();
            UseAlbum = context.Reader.Read<bool>();
            UseYear = context.Reader.Read<bool>();
            UseTrackNum = context.Reader.Read<bool>();
            UseTrackCount = context.Reader.Read<bool>();
            UseGenre = context.Reader.Read<bool>();
            UseComments = context.Reader.Read<bool>();
            UseLyrics = context.Reader.Read<bool>();
        }
    }
}
