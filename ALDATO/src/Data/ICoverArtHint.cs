/*
 * Cover art hint with a GUID kind, a value, a URL and a score.
 */
using System;


namespace ALDATO.Data
{
    public interface ICoverArtHint : IDataIntfBase
    {
        Guid Type { get; }
        string Value { get; }
        string Url { get; }
        double Score { get; }
    }
}
