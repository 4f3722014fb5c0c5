/*
 * Adds setters for PictureData, Type and Source; each new member hides the read-only one inherited
 * from IPictureProposal.
 */
using System;

namespace ALDATO.Data
{
    public interface IPictureWriteable : IPictureProposal, IDataIntfBase
    {
        new byte[] PictureData { get; set; }
        new PictureType Type { get; set; }
        new InfoSource Source { get; set; }
    }
}
