/*
 * Holds the release facts a score is built from; each is nullable, so unknown differs from false
 * or zero. They are stored after the base list of attached indexes.
 */
using System;

namespace ALDATO.Data
{
    /// <summary>
    /// Release facts used in scoring, filled by the workers; null means unknown. The scorer writes
    /// ScoreValue.
    /// </summary>
    public class ScoreRelease : DataIntfBase, IScoreRelease
    {
        public double ScoreValue { get; set; }
        public bool? IsOriginal { get; set; }
        public bool? IsArtistSame { get; set; }
        public ReleaseType? Type { get; set; }
        public string Country { get; set; }
        public DateTime? Date { get; set; }
        public double? OriginalTagMatches { get; set; }

        public override void Serialize(SerializationContext context)
        {
            base.Serialize(context);
            // WriteValue turns values into invariant text: the double uses format R so it
            // round-trips, the enum becomes its number, and null is written as null.
            WriteValue(context, ScoreValue);
            WriteValue(context, IsOriginal);
            WriteValue(context, IsArtistSame);
            WriteValue(context, Type);
            context.Writer.Write(Country);
            WriteValue(context, Date);
            WriteValue(context, OriginalTagMatches);
        }

        public override void Deserialize(SerializationContext context)
        {
            base.Deserialize(context);
            // ScoreValue is a plain double and is always written as text, so Value is expected to
            // exist. The read order must match Serialize.
            ScoreValue = ReadValue<double>(context).Value;
            IsOriginal = ReadValue<bool>(context);
            IsArtistSame = ReadValue<bool>(context);
            Type = ReadValue<ReleaseType>(context);
            Country = context.Reader.Read<string>();
            Date = ReadValue<DateTime>(context);
            OriginalTagMatches = ReadValue<double>(context);
        }
    }
}
