/*
 * Holds one candidate picture with its type, source, image link, use flag and bytes. The tag
 * proposal, score and web link that belong to it are looked up among the attached data interfaces,
 * and each is null when absent. Serialize and Deserialize add five fields after the base list of
 * attached indexes, in a fixed order, so the two must change together.
 */
using System;

namespace ALDATO.Data
{
    /// <summary>
    /// A picture candidate; the tag proposal, score and web link that belong to it are attached
    /// data interfaces.
    /// </summary>
    public class PictureProposal : DataIntfBase, IPictureProposal
    {
        public PictureProposal() {}
        public PictureProposal(PictureType type, byte[] pictureData, InfoSource source, string imageUrl)
            : this()
        {
            Type = type;
            PictureData = pictureData;
            Source = source;
            ImageUrl = imageUrl;
        }

        public PictureType Type { get; set; }
        public bool UsePicture { get; set; }
        public byte[] PictureData { get; set; }
        public string ImageUrl { get; set; }
        public InfoSource Source { get; set; }

        /// <summary>
        /// The first attached ITagProposal; errorIfNotFound is false, so it returns null instead of
        /// throwing.
        /// </summary>
        public ITagProposal _TagProposal
        {
            get { return GetDataIntf<ITagProposal>(false); }
        }
        public IScoreRelease _Score
        {
            get { return GetDataIntf<IScoreRelease>(false); }
        }
        public IWebLink _WebLink
        {
            get { return GetDataIntf<IWebLink>(false); }
        }

        /// <summary>
        /// False for null and for an empty array, so zero-length data counts as no picture.
        /// </summary>
        public bool HasPicture
        {
            get { return PictureData != null && PictureData.Length > 0; }
        }

        /// <summary>
        /// The image bytes are written only when context.StoreImageContent is set.
        /// </summary>
        public override void Serialize(SerializationContext context)
        {
            base.Serialize(context);
            context.Writer.Write(Type);
            context.Writer.Write(Source);
            context.Writer.Write(ImageUrl);
            context.Writer.Write(UsePicture);
            // Without StoreImageContent, null is written, so reading back gives PictureData null
            // even where the picture had bytes.
            context.Writer.Write(context.StoreImageContent && PictureData != null ? Convert.ToBase64String(PictureData) : null);
        }

        public override void Deserialize(SerializationContext context)
        {
            base.Deserialize(context);
            Type = context.Reader.Read<PictureType>();
            Source = context.Reader.Read<InfoSource>();
            ImageUrl = context.Reader.Read<string>();
            UsePicture = context.Reader.Read<bool>();
            string data = context.Reader.Read<string>();
            // Null text stays null; any other text is decoded from Base64 back into bytes.
            PictureData = data == null ? null : Convert.FromBase64String(data);
        }
    }
}
