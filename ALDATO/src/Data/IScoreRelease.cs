/*
 * Release score with optional facts about the release; each fact is nullable, so null means no
 * value.
 */
using System;

namespace ALDATO.Data
{
    public interface IScoreRelease : IScore  , IDataIntfBase
    {
        Nullable<Boolean> IsOriginal { get; }
        Nullable<Boolean> IsArtistSame { get; }
        Nullable<ReleaseType> Type { get; }
        String Country { get; }
        Nullable<DateTime> Date { get; }
        Nullable<Double> OriginalTagMatches { get; }
    }
}
