/*
 * Identifier strings for private frames kept in media files.
 */
namespace ALDATO.EcoSystem
{
    public static class PrivateFrameIdents
    {
        public static string[] IDs = { "MTB.AcoustIDResponse", "MTB.UIDs", "MTB.Backup", "MTB.LastfmResponse" };
        /// <summary>
        /// The named fields copy IDs entries by position during type setup, so reordering IDs
        /// changes what each name refers to.
        /// </summary>
        public static readonly string AcoustIDResponse = IDs[0];
        public static readonly string UIDs = IDs[1];
        public static readonly string Backup = IDs[2];
        public static readonly string LastfmResponse = IDs[3];

        public static readonly string MeanAppletag = "com.apple.iTunes";
    }
}
