using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ALDATO.Data;
using ALDATO.EcoSystem;
using ixrolia.AshInet;
using ToolBox;

namespace MTBGUI.UserControls.DetailsPanel
{
    /// <summary>
    /// Interaction logic for DetailsPanel.xaml. Its DataContext is the selected song.
    /// </summary>
    public partial class DetailsPanel : UserControl
    {
        public DetailsPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by the main window when it is activated; the paste button (the window's Paste command)
        /// is enabled only while the clipboard holds an image.
        /// </summary>
        public bool ClipboardHasImage
        {
            get { return PasteCoverButton.IsEnabled; }
            set { PasteCoverButton.IsEnabled = value; }
        }

        /// <summary>
        /// The picture becomes the front cover of the selected song and is saved into its file.
        /// Empty data (no image on the clipboard) or no selected song does nothing.
        /// </summary>
        public void UsePictureFromBytes(byte[] pictureData)
        {
            var mediaItem = DataContext as IMediaItem;
            if (mediaItem != null && pictureData != null && pictureData.Length > 0)
            {
                var pictureProposal = new PictureProposal(PictureType.CoverFront, pictureData, InfoSource.UserData, string.Empty)
                {
                    UsePicture = true
                };
                mediaItem.SaveProposals(new List<IDataIntfBase> { pictureProposal });
            }
        }

        private void CoverBorder_DragOver(object sender, DragEventArgs e)
        {
            ClipboardTools.CheckPictureDragOver(sender, e);
        }

        private void CoverBorder_Drop(object sender, DragEventArgs e)
        {
            var ms = ClipboardTools.GetPictureFromDrop(sender, e);
            if (ms != null)
            {
                UsePictureFromBytes(ms.ToArray());
                AshInetConnector.LogFeature(AshInetMTBFeature.Use_Cover_FromDragAndDrop);
            }
        }

        /// <summary>
        /// Writes the tag and cover kept in the backup frame back into the file.
        /// </summary>
        private void RestoreOriginalDataButton_Click(object sender, RoutedEventArgs e)
        {
            var mediaItem = DataContext as IMediaItem;
            if (mediaItem != null)
            {
                mediaItem.RestoreOriginalData();
                AshInetConnector.LogFeature(AshInetMTBFeature.RestoreOriginalData);
            }
        }
    }
}
