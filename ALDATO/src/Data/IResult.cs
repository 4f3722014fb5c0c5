/*
 * One lookup result for an owning media item, bundling tag, picture, score and web link proposals;
 * ResultComparer orders results by IsAlbum, then ScoreValue.
 */
using System;
using System.Collections.Generic;

using ALDATO.EcoSystem;

namespace ALDATO.Data
{
    public interface IResult : IDataIntfBase
    {
        IMediaItem Owner { get; set;}

        //Intfs
        ITagProposal _TagProposal { get; }
        IPictureProposal _PictureProposal { get; }
        IScoreResult _ScoreResult { get; }
        IEnumerable<IWebLink> _WebLinks { get; }

        //Summenbildung der Scores
        Double ScoreValue { get; }
        Boolean IsAlbum { get; }
    }
}
