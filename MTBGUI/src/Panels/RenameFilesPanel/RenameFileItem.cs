using ALDATO.EcoSystem;

namespace MTBGUI.Panels.RenameFilesPanel
{
    /// <summary>
    /// A song in the rename list with the file name its tags give.
    /// </summary>
    public class RenameFileItem
    {
        public IMediaItem MediaItem { get; set; }

        public string FileName
        {
            get { return MediaItem.MediaFile.FileName; }
        }

        /// <summary>
        /// Null when the pattern is no valid format.
        /// </summary>
        public string NewFileName { get; set; }
    }
}
