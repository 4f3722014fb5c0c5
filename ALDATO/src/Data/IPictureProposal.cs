/*
 * Proposed picture: its type, raw bytes, image URL and source, plus a linked tag proposal, release
 * score and web link. UsePicture, ImageUrl and Source can be set.
 */
using System;

namespace ALDATO.Data
{
    public interface IPictureProposal : IDataIntfBase
    {
        PictureType Type { get; }

        Boolean UsePicture { get; set; } // Gibts Picture Informationen bei diesem Work-Element

        byte[] PictureData { get; }

        string ImageUrl { get; set; }

        InfoSource Source { get; set; }

        // Intfs
        ITagProposal _TagProposal { get; }
        IScoreRelease _Score { get; }
        IWebLink _WebLink { get; }
        Boolean HasPicture { get; }
    }
}
