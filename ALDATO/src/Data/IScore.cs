/*
 * Settable numeric score, extended by the release and result scores.
 */
using System;

namespace ALDATO.Data
{
    public interface IScore : IDataIntfBase
    {
        Double ScoreValue { get; set; }
    }
}
