/*
 * Tag proposal whose text, number and source fields can be written; each new member hides the
 * read-only one in ITagProposal, while Lyrics and the Use flags stay as inherited.
 */
using System;

namespace ALDATO.Data
{
    public interface ITagWriteable : ITagProposal, IDataIntfBase
    {
        new string Title { get; set; }
        new string Artist { get; set; }
        new string Album { get; set; }
        new Nullable<UInt32> Year { get; set; }
        new Nullable<UInt32> TrackNum { get; set; }
        new Nullable<UInt32> TrackCount { get; set; }
        new string Genre { get; set; }
        new string Comments { get; set; }

        new InfoSource Source { get; set; }
    }
}
