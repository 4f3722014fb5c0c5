namespace ALDATO.Data
{
    /// <summary>
    /// The writable current or original picture of a media item.
    /// </summary>
    public class PictureWriteable : PictureProposal, IPictureWriteable
    {
        public PictureWriteable() {}
        public PictureWriteable(PictureType type, byte[] pictureData, InfoSource source, string imageUrl)
            : base(type, pictureData, source, imageUrl)
        {
        }
    }
}
