/*
 * Extends the release facts of a score with four nullable facts about the result's picture, and
 * writes them after the base data. Serialize and Deserialize must handle the fields in the same
 * order, since values are read back by position. The second factory method builds on the first.
 */
using System;

namespace ALDATO.Data
{
    /// <summary>
    /// Release facts plus the facts of the picture of one result.
    /// </summary>
    public class ScoreResult : ScoreRelease, IScoreResult
    {
        public long? ImageSize { get; set; }
        public InfoSource? ImageSource { get; set; }
        public int? ImageHW { get; set; }
        public double? ImageRatio { get; set; }

        /// <summary>
        /// Deviation of the ratio from a square picture.
        /// </summary>
        public double? ImageRatioDev
        {
            // Distance from 1.0 in either direction, so a ratio of 0.8 gives 0.2 and 1.25 gives
            // 0.25; no ratio gives null.
            get { return ImageRatio == null ? (double?)null : Math.Abs(ImageRatio.Value - 1.0); }
        }

        public override void Serialize(SerializationContext context)
        {
            // The base data goes first, then each picture value as invariant text or null, so a
            // missing fact comes back as null.
            base.Serialize(context);
            WriteValue(context, ImageSize);
            WriteValue(context, ImageSource);
            WriteValue(context, ImageHW);
            WriteValue(context, ImageRatio);
        }

        public override void Deserialize(SerializationContext context)
        {
            base.Deserialize(context);
            // Read in the same order the values were written.
            ImageSize = ReadValue<long>(context);
            ImageSource = ReadValue<InfoSource>(context);
            ImageHW = ReadValue<int>(context);
            ImageRatio = ReadValue<double>(context);
        }

        /// <summary>
        /// Takes over the release facts; a null release gives empty facts.
        /// </summary>
        public static ScoreResult FromScoreRelease(IScoreRelease release)
        {
            var r = new ScoreResult();
            if (release != null)
            {
                r.ScoreValue = release.ScoreValue;
                r.IsOriginal = release.IsOriginal;
                r.IsArtistSame = release.IsArtistSame;
                r.Type = release.Type;
                r.Country = release.Country;
                r.Date = release.Date;
                r.OriginalTagMatches = release.OriginalTagMatches;
            }
            return r;
        }

        /// <summary>
        /// Full copy, the picture facts included.
        /// </summary>
        public static ScoreResult FromScoreResult(IScoreResult result)
        {
            // A null result yields an empty ScoreResult here, and the picture facts are skipped.
            var r = FromScoreRelease(result);
            if (result != null)
            {
                r.ImageSize = result.ImageSize;
                r.ImageSource = result.ImageSource;
                r.ImageHW = result.ImageHW;
                r.ImageRatio = result.ImageRatio;
            }
            return r;
        }
    }
}
