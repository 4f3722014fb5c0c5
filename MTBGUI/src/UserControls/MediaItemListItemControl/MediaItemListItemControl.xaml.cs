#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ALDATO.Data;
using ALDATO.EcoSystem;
using Ash_Lang2.Interop;
using ImageWorker;
using Logging;
using ixrolia.AshInet;
using ToolBox;
using PictureType = ALDATO.Data.PictureType;
using Style = System.Windows.Style;

#endregion

namespace MTBGUI.UserControls.MediaItemListItemControl
{
    /// <summary>
    ///     Interaktionslogik für MediaItemListItemControl.xaml
    /// </summary>
    public partial class MediaItemListItemControl : UserControl, INotifyPropertyChanged
    {
        #region Constructors

        public MediaItemListItemControl()
        {
            InitializeComponent();
        }

        #endregion

        #region DependencyProperties

        /// <summary>
        ///     Stores the info of the MediaItem being seleted or not
        /// </summary>
        public bool IsSelected
        {
            get { return (bool) GetValue(IsSelectedProperty); }
            // Only this setter raises PropertyChanged; bindings, styles or SetValue calls that
            // change the dependency property skip it.
            set
            {
                SetValue(IsSelectedProperty, value);
                NotifyPropertyChanged("IsSelected");
            }
        }

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof (bool),
            typeof (MediaItemListItemControl),
            new PropertyMetadata(false));


        /// <summary>
        ///     Will be true, if at least one or more proposals were found for this item.
        /// </summary>
        public bool HasResults
        {
            get { return (bool) GetValue(HasResultsProperty); }
            // Unlike IsSelected, no PropertyChanged is raised here.
            set { SetValue(HasResultsProperty, value); }
        }

        public static readonly DependencyProperty HasResultsProperty = DependencyProperty.Register(
            "HasResults", typeof (bool),
            typeof (MediaItemListItemControl),
            new PropertyMetadata(false));

        #endregion

        #region Events & Handlers

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        ///     This handler will let the MediaItemListControl know, that the user wants to open
        ///     this file with default app
        /// </summary>
        protected virtual void OnFileNameClicked(MediaItemListItemControlEventArgs e)
        {
            EventHandler<MediaItemListItemControlEventArgs> handler = FileNameTextBlockClick;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        ///     Is risen, when one of the Textblocks, showing the path to the media item has been clicked by
        ///     the user. The idea is to open the track with whatever standard app the user has chosen for opening these files,
        ///     so basically achieving the same thing as if the user double-clicked a file in explorer.
        /// </summary>
        public event EventHandler<MediaItemListItemControlEventArgs> FileNameTextBlockClick;

        private void MediaItemListItemButtonFilePathOpenClick(object sender, RoutedEventArgs e)
        {
            var eventArgs = new MediaItemListItemControlEventArgs();
            // MediaItem is null when the DataContext is not an IMediaItem; listeners get the event
            // anyway.
            eventArgs.MediaItem = this.DataContext as IMediaItem;
            OnFileNameClicked(eventArgs);
        }

        private void ImagePreview_Initialized(object sender, EventArgs e)
        {
            // Limits are read from settings each time an image initializes, so changes reach only
            // previews created afterwards.
            var settings = new ImagePreviewSettings();

            var img = (Image) sender;
            img.MaxHeight = settings.MaxPreviewHeight;
            img.MaxWidth = settings.MaxPreviewWidth;
        }

        /// <summary>
        ///     Fires when the user wants to see the errors a tag contains
        /// </summary>
        public event EventHandler<MediaItemListItemControlEventArgs> OpenErrorsButtonClick;

        /// <summary>
        ///     Fires the <c>OpenErrorsButtonClick</c>-<c>EventHandler</c>
        /// </summary>
        /// <param name="e">The instance containing the event data.</param>
        protected virtual void OnOpenErrorsButtonClicked(MediaItemListItemControlEventArgs e)
        {
            EventHandler<MediaItemListItemControlEventArgs> handler = OpenErrorsButtonClick;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void MediaItemListItemButtonShowErrorsClick(object sender, RoutedEventArgs e)
        {
            var eventArgs = new MediaItemListItemControlEventArgs();
            var item = this.DataContext as IMediaItem;
            eventArgs.MediaItem = item;
            OnOpenErrorsButtonClicked(eventArgs);
        }

        //Support Drop Handlers
        private void MediaItemListItem_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetData(DataFormats.FileDrop) is string[])
                {
                    var files = (string[]) e.Data.GetData(DataFormats.FileDrop);
                    // Only the first dropped file is considered, and only its extension is checked
                    // before the picture is read.
                    string droppedFile = files.FirstOrDefault();
                    if (ImageTools.HasFileValidImageExtension(droppedFile))
                    {
                        var ms = ClipboardTools.GetPictureFromDrop(sender, e);
                        if (ms != null)
                        {
                            // A dropped file becomes a front cover marked as user data, with no
                            // URL, and flagged for use before it is handed to SaveProposals.
                            var pictureProposalNew = new PictureProposal(PictureType.CoverFront, ms.ToArray(), InfoSource.UserData, string.Empty)
                            {
                                UsePicture = true
                            };

                            var mp3 = DataContext as IMediaItem;
                            if (mp3 != null)
                            {
                                mp3.SaveProposals(new List<IDataIntfBase>() {pictureProposalNew});
                            }
                        }
                    }
                }
                else if (e.Data.GetData(typeof (PictureProposal)) != null)
                {
                    // Pictures dragged as a PictureProposal object arrive here, such as one
                    // started by Ctrl+drag on a cover.
                    var mp3 = DataContext as IMediaItem;
                    if (mp3 != null)
                    {
                        var pictureProposalNew = e.Data.GetData(typeof (PictureProposal)) as PictureProposal;
                        if (pictureProposalNew != null)
                        {
                            pictureProposalNew.UsePicture = true;
                            mp3.SaveProposals(new List<IDataIntfBase>() {pictureProposalNew});
                        }
                    }
                }
                else
                {
                    // Data of any other kind is left unhandled so the drop can bubble to parent
                    // elements.
                    e.Handled = false;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed drop ends here.
                Log<MainWindow>.LogException(ex, "", TraceEventType.Error);
                e.Handled = false;
            }
        }

        private void MediaItemListItem_DragOver(object sender, DragEventArgs e)
        {
            ClipboardTools.CheckPictureDragOver(sender, e);

            // Pictures and proposals are accepted with every effect, overriding whatever the check
            // above may have set. The event stays unhandled so containers can also react.
            if (e.Data.GetData(typeof (PictureWriteable)) != null || e.Data.GetData(typeof (PictureProposal)) != null)
            {
                e.Effects = DragDropEffects.All;
            }

            e.Handled = false;
        }

        private void TextBlock_DataContextChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {
            var txtBlock = sender as TextBlock;
            if (txtBlock != null && !(DataContext is MediaItemFileBase))
            {
                // Outside a MediaItemFileBase context the XAML binding is replaced by one with an
                // empty path. This tests the control's DataContext, not the text block's.
                txtBlock.SetBinding(TextBlock.TextProperty, string.Empty);
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switch (e.ChangedButton)
            {
                case MouseButton.Left:
                    // Only Ctrl with the left button starts a drag, so a plain click on the cover
                    // does nothing here.
                    if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        // get the picture being dragged
                        var item = DataContext as IMediaItem;
                        if (item != null && item._PictureCurrent != null)
                        {
                            // A song without a current picture starts no drag. The drag carries
                            // a new proposal built from it, not the object itself.
                            var picPrp = new PictureProposal(item._PictureCurrent.Type,
                                item._PictureCurrent.PictureData, item._PictureCurrent.Source,
                                item._PictureCurrent.ImageUrl);
                            // DoDragDrop blocks until the drop ends; targets receive the proposal
                            // through Drop handlers such as the one above.
                            DragDrop.DoDragDrop((DependencyObject) sender, picPrp, DragDropEffects.Copy);
                        }
                    }
                    break;
                case MouseButton.Right:
                    break;
            }
        }

        private void ExportCoverToFile_Click(object sender, RoutedEventArgs e)
        {
            var item = DataContext as IMediaItem;
            if (item != null)
            {
                var saveFileDlg = new System.Windows.Forms.SaveFileDialog { Filter = ImageWorker.ImageWorker.ImageSaveFilter };
                // Suggested name: artist "Band" and title "Song" give "Band-Song-Cover.jpg", with
                // characters the helper rejects replaced by '_'.
                saveFileDlg.FileName = PathEx.RemoveInvalidCharacters(string.Format("{0}-{1}-Cover.jpg", item._TagCurrent.Artist, item._TagCurrent.Title), '_');
                // The picture checks run before ShowDialog, so no dialog appears when there is no
                // cover to save.
                if (item._PictureCurrent != null && item._PictureCurrent.PictureData != null && saveFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The encoder follows the extension the user finally chose, so the .jpg in the
                    // suggestion is only a default.
                    ImageWorker.ImageWorker.SaveImageAs(item._PictureCurrent.PictureData, ImageWorker.ImageWorker.ImageEncoderFormatFromFileName(saveFileDlg.FileName), saveFileDlg.FileName);
                    // Reported only after a confirmed export that was written without throwing.
                    AshInetConnector.LogFeature(AshInetMTBFeature.Save_Cover_To_File);
                }
            }
        }

        /// <summary> Raised when the layout of the control changes. </summary>
        /// <remarks> Adds a ToolTip with the full text to those text blocks whose
        /// content cannot be presented fully. </remarks>
        private void userControl_LayoutUpdated(object sender, EventArgs e)
        {
            // Runs on every layout pass, so each pass measures these five text blocks twice.
            SetOrRemoveTextBlockToolTip(tbTitleTextBlock);
            SetOrRemoveTextBlockToolTip(tbArtistTextBlock);
            SetOrRemoveTextBlockToolTip(tbAlbumYearTextBlock);
            SetOrRemoveTextBlockToolTip(tbGenreTextBlock);
            SetOrRemoveTextBlockToolTip(tbFilePathTextBlock);
        }

        /// <summary> Add a ToolTip if a text block has too long content, remove it otherwise.</summary>
        /// <remarks> The tag of the text block may name a style resource for the ToolTip.</remarks>
        private void SetOrRemoveTextBlockToolTip(TextBlock textBlock)
        {
            if (textBlock == null) return;
            textBlock.TextWrapping = TextWrapping.Wrap;
            // UpdateLayout forces a synchronous measure so ActualHeight reflects the wrapping just
            // set; without it both readings would come from the same earlier layout.
            textBlock.UpdateLayout();
            double actualHeightOriginal = textBlock.ActualHeight;

            // The block is always left with NoWrap, whatever its XAML says. A wrapped height above
            // the single-line height means the text is cut off.
            textBlock.TextWrapping = TextWrapping.NoWrap;
            textBlock.UpdateLayout();

            // If the text exceeds the height of a single line, we add a tooltip so it can be read fully.
            textBlock.ToolTip = actualHeightOriginal > textBlock.ActualHeight ? new ToolTip { Content = textBlock.Text } : null;

            // Use the tags of the text blocks as style names for the ToolTips.
            var toolTipStyleKey = (string) textBlock.Tag;
            if (!string.IsNullOrWhiteSpace(toolTipStyleKey))
            {
                try
                {
                    if (textBlock.ToolTip != null)
                        ((ToolTip) textBlock.ToolTip).Style = (Style) Resources[toolTipStyleKey];
                }
                catch (Exception) {}
            }
        }

        #endregion
    }

    public class MediaItemListItemControlEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        ///     Sets or gets the MediaItem
        /// </summary>
        /// <value>The media item.</value>
        public IMediaItem MediaItem { get; set; }

        #endregion
    }
}
