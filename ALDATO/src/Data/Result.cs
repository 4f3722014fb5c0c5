/*
 * Exposes the tag proposal, picture proposal and score result held by a result, with defaults when
 * one is missing: ScoreValue falls back to 0.0 and IsAlbum to false. Web links are gathered
 * lazily, first those on the tag proposal, then those on the picture proposal, so each enumeration
 * sees the links attached at that moment.
 */
using System.Collections.Generic;
using ALDATO.EcoSystem;

namespace ALDATO.Data
{
    public partial class Result : DataIntfBase, IResult
    {
        public IMediaItem Owner { get; set; }

        public ITagProposal _TagProposal
        {
            get { return GetDataIntf<ITagProposal>(false); }
        }
        public IPictureProposal _PictureProposal
        {
            get { return GetDataIntf<IPictureProposal>(false); }
        }
        public IScoreResult _ScoreResult
        {
            get { return GetDataIntf<IScoreResult>(false); }
        }
        public IEnumerable<IWebLink> _WebLinks
        {
            get { return _AllWebLinks; }
        }

        public double ScoreValue
        {
            get { return _ScoreResult != null ? _ScoreResult.ScoreValue : 0.0; }
        }
        public bool IsAlbum
        {
            get { return _TagProposal != null && _TagProposal.IsAlbum; }
        }

        public IEnumerable<IWebLink> _AllWebLinks
        {
            get
            {
                // Each read of _TagProposal or _PictureProposal repeats the GetDataIntf lookup; a
                // result with neither proposal yields an empty sequence.
                if (_TagProposal != null)
                {
                    foreach (IWebLink webLink in _TagProposal.GetDataIntfs<IWebLink>())
                    {
                        yield return webLink;
                    }
                }
                if (_PictureProposal != null)
                {
                    foreach (IWebLink webLink in _PictureProposal.GetDataIntfs<IWebLink>())
                    {
                        yield return webLink;
                    }
                }
            }
        }

    }
}
