/*
 * Shows one search-result proposal for a media item as a WPF user control and lets the user take
 * its values over. The proposal comes from the DataContext and is cached in ResultProposal
 * whenever the context changes, and every handler reads that cache. A double-click on a field
 * first clears every Use flag through UseNothing, then sets only the chosen flags, copies those
 * values into the owner's current tag and raises the matching event. The accept button instead
 * sets all flags at once and raises two events. Each action then reports a feature through
 * AshInetConnector.LogFeature, and the cover image can also be dragged out with Ctrl held or saved
 * to a file.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ALDATO.Data;
using ixrolia.AshInet;

namespace MTBGUI.UserControls.MediaItemProposalListItemControl
{
    /// <summary>
    /// Interaction logic for MediaItemProposalListItemControl.xaml
    /// </summary>
    public partial class MediaItemProposalListItemControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Reads the application's Debug setting on every get and raises no change notification, so
        /// a binding sees a new value only when it reads the property again.
        /// </summary>
        public bool IsDebug
        {
            get { return Properties.Settings.Default.Debug; }
        }

        /// <summary>
        /// Set only by userControl_DataContextChanged; it is null when the DataContext is not an
        /// IResult, a case that UseNothing, the accept button and the export handler check for.
        /// </summary>
        private IResult ResultProposal { get; set; }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name, with this control as sender; does
        /// nothing when no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region IsSelected Property

        /// <summary>
        /// Backed by IsSelectedProperty. The setter also raises PropertyChanged, but a value set
        /// directly through SetValue, as WPF bindings and styles do, bypasses this setter and
        /// raises only the dependency property's own notification.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool) GetValue(IsSelectedProperty); }
            set
            {
                SetValue(IsSelectedProperty, value);
                NotifyPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Registered with a default of false and no change callback or coercion.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected",
                                        typeof (Boolean), typeof (MediaItemProposalListItemControl),
                                        new PropertyMetadata(false));

        #endregion

        #region Events
        #region ProposalUsed Event

        /// <summary>
        /// Raised by the accept button right after UseProposalsClick, with a separate event-args
        /// instance carrying the same result.
        /// </summary>
        public event EventHandler<MediaItemProposalListItemControlEventArgs> ProposalUsed;

        /// <summary>
        /// Copies the delegate to a local before the null check so an unsubscribe between the check
        /// and the call cannot leave it null; each On... method below follows the same pattern.
        /// </summary>
        protected virtual void OnProposalUsed(MediaItemProposalListItemControlEventArgs e)
        {
            EventHandler<MediaItemProposalListItemControlEventArgs> handler = ProposalUsed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region UseCoverImageClick Event

        /// <summary>
        /// Raised by a double-click on the picture once the picture flag is the only Use flag left
        /// true.
        /// </summary>
        public event EventHandler<MediaItemProposalListItemControlEventArgs> UseCoverImageClick;

        protected virtual void OnUseCoverImageClicked(MediaItemProposalListItemControlEventArgs e)
        {
            EventHandler<MediaItemProposalListItemControlEventArgs> handler = UseCoverImageClick;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion
        #region UseTitleClicked Event
        public event EventHandler<MediaItemProposalListItemControlEventArgs> UseTitleClick;

        protected virtual void OnUseTitleClicked(MediaItemProposalListItemControlEventArgs e)
        {
            EventHandler<MediaItemProposalListItemControlEventArgs> handler = UseTitleClick;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
        #region UseArtistClicked Event
        public event EventHandler<MediaItemProposalListItemControlEventArgs> UseArtistClick;

        protected virtual void OnUseArtistClicked(MediaItemProposalListItemControlEventArgs e)
        {
            EventHandler<MediaItemProposalListItemControlEventArgs> handler = UseArtistClick;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
        #region UseAlbumYearClicked Event
        /// <summary>
        /// A single event covers both album and year, because the album/year handler takes them
        /// over as a pair.
        /// </summary>
        public event EventHandler<MediaItemProposalListItemControlEventArgs> UseAlbumYearClick;

        protected virtual void OnUseAlbumYearClicked(MediaItemProposalListItemControlEventArgs e)
        {
            EventHandler<MediaItemProposalListItemControlEventArgs> handler = UseAlbumYearClick;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region UseTrackNumClicked Event

        public event EventHandler<MediaItemProposalListItemControlEventArgs> UseTrackNumClick;

        protected virtual void OnUseTrackNumClicked(MediaItemProposalListItemControlEventArgs e)
        {
            EventHandler<MediaItemProposalListItemControlEventArgs> handler = UseTrackNumClick;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
        #region UseTrackCountClicked Event

        public event EventHandler<MediaItemProposalListItemControlEventArgs> UseTrackCountClick;

        protected virtual void OnUseTrackCountClicked(MediaItemProposalListItemControlEventArgs e)
        {
            EventHandler<MediaItemProposalListItemControlEventArgs> handler = UseTrackCountClick;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region UseProposalsClick Event

        /// <summary>
        /// Raised only by the accept button, before ProposalUsed.
        /// </summary>
        public event EventHandler<MediaItemProposalListItemControlEventArgs> UseProposalsClick;

        protected virtual void OnUseProposalsClicked(MediaItemProposalListItemControlEventArgs e)
        {
            EventHandler<MediaItemProposalListItemControlEventArgs> handler = UseProposalsClick;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Builds the visual tree from the XAML part of this partial class.
        /// </summary>
        public MediaItemProposalListItemControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Caps the preview image at the sizes from a fresh ImagePreviewSettings instance; sender
        /// must be an Image, or the cast throws InvalidCastException.
        /// </summary>
        private void ImagePreview_Initialized(object sender, EventArgs e)
        {
            var settings = new ImagePreviewSettings();
            var image = (Image) sender;
            image.MaxHeight = settings.MaxPreviewHeight;
            image.MaxWidth = settings.MaxPreviewWidth;
        }

        /// <summary>
        /// Resets every Use flag on the picture and tag proposals to false, so the single-field
        /// handler that follows leaves exactly its own flags set. A null result or a missing
        /// proposal part is skipped, and values already copied into the owner's current tag are not
        /// undone.
        /// </summary>
        private void UseNothing(IResult result)
        {
            if (result != null)
            {
                if (result._PictureProposal != null)
                    result._PictureProposal.UsePicture = false;
                if (result._TagProposal != null)
                {
                    result._TagProposal.UseAlbum = false;
                    result._TagProposal.UseArtist = false;
                    result._TagProposal.UseComments = false;
                    result._TagProposal.UseGenre = false;
                    result._TagProposal.UseTitle = false;
                    result._TagProposal.UseTrackCount = false;
                    result._TagProposal.UseTrackNum = false;
                    result._TagProposal.UseYear = false;
                }
            }
        }

        /// <summary>
        /// Accepts the whole proposal. It requires a result with an owner, turns on the picture
        /// flag when a picture exists and all eight tag flags, raises UseProposalsClick and then
        /// ProposalUsed, and logs the acceptance. Unlike the field handlers, it copies no values
        /// into the owner's current tag.
        /// </summary>
        private void UseProposalsButtonOnClick(object sender, RoutedEventArgs e)
        {
            if (ResultProposal != null && ResultProposal.Owner != null)
            {
                if (ResultProposal._PictureProposal != null)
                    ResultProposal._PictureProposal.UsePicture = true;
                ResultProposal._TagProposal.UseAlbum = true;
                ResultProposal._TagProposal.UseArtist = true;
                ResultProposal._TagProposal.UseComments = true;
                ResultProposal._TagProposal.UseGenre = true;
                ResultProposal._TagProposal.UseTitle = true;
                ResultProposal._TagProposal.UseTrackCount = true;
                ResultProposal._TagProposal.UseTrackNum = true;
                ResultProposal._TagProposal.UseYear = true;
                OnUseProposalsClicked(new MediaItemProposalListItemControlEventArgs() {Result = ResultProposal});
                OnProposalUsed(new MediaItemProposalListItemControlEventArgs() {Result = ResultProposal});
                AshInetConnector.LogFeature(AshInetMTBFeature.MTBMatchFoundAccepted);
            }
        }

        /// <summary>
        /// Needs a left-button double-click on a result with a picture. It sets only the picture
        /// flag and, unlike the field handlers, copies nothing into the owner's current tag.
        /// </summary>
        private void UsePicture_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((e.ChangedButton == MouseButton.Left) && (e.ClickCount == 2) && ResultProposal._PictureProposal != null)
            {
                UseNothing(ResultProposal);
                ResultProposal._PictureProposal.UsePicture = true;
                OnUseCoverImageClicked(new MediaItemProposalListItemControlEventArgs() {Result = ResultProposal});
                AshInetConnector.LogFeature(AshInetMTBFeature.Use_Cover_FromProposal);
            }
        }

        /// <summary>
        /// Accepts a double-click with any mouse button, unlike the picture handler, which needs
        /// the left button. It copies the proposal's Title into Owner._TagCurrent.Title, leaves
        /// UseTitle as the only flag set, raises UseTitleClick and logs the use.
        /// </summary>
        private void UseTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                // Must run before the flag is set, or UseNothing would clear that flag again.
                UseNothing(ResultProposal);
                ResultProposal._TagProposal.UseTitle = true;
                ResultProposal.Owner._TagCurrent.Title = ResultProposal._TagProposal.Title;
                OnUseTitleClicked(new MediaItemProposalListItemControlEventArgs() {Result = ResultProposal});
                AshInetConnector.LogFeature(AshInetMTBFeature.Use_Title_FromProposal);
            }
        }

        /// <summary>
        /// Follows the same sequence as the title handler, for the artist field.
        /// </summary>
        private void UseArtist_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                UseNothing(ResultProposal);
                ResultProposal._TagProposal.UseArtist = true;
                ResultProposal.Owner._TagCurrent.Artist = ResultProposal._TagProposal.Artist;
                OnUseArtistClicked(new MediaItemProposalListItemControlEventArgs() {Result = ResultProposal});
                AshInetConnector.LogFeature(AshInetMTBFeature.Use_Artist_FromProposal);
            }
        }

        /// <summary>
        /// Album and year are taken over as a pair: both flags are set and both values copied, so
        /// after this call exactly UseAlbum and UseYear are true.
        /// </summary>
        private void UseAlbumYear_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                UseNothing(ResultProposal);
                ResultProposal._TagProposal.UseAlbum = true;
                ResultProposal._TagProposal.UseYear = true;
                ResultProposal.Owner._TagCurrent.Album = ResultProposal._TagProposal.Album;
                ResultProposal.Owner._TagCurrent.Year = ResultProposal._TagProposal.Year;
                OnUseAlbumYearClicked(new MediaItemProposalListItemControlEventArgs() {Result = ResultProposal});
                AshInetConnector.LogFeature(AshInetMTBFeature.Use_AlbumYear_FromProposal);
            }
        }

        /// <summary>
        /// Keeps ResultProposal in step with the DataContext; the as cast gives null for any object
        /// that is not an IResult.
        /// </summary>
        private void userControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ResultProposal = DataContext as IResult;
        }

        /// <summary>
        /// Follows the same sequence as the title handler, for the track number.
        /// </summary>
        private void UseTrackNum_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                UseNothing(ResultProposal);
                ResultProposal._TagProposal.UseTrackNum = true;
                ResultProposal.Owner._TagCurrent.TrackNum = ResultProposal._TagProposal.TrackNum;
                OnUseTrackNumClicked(new MediaItemProposalListItemControlEventArgs() {Result = ResultProposal});
                AshInetConnector.LogFeature(AshInetMTBFeature.Use_TrackNum_FromProposal);
            }
        }

        /// <summary>
        /// Follows the same sequence as the title handler, for the track count.
        /// </summary>
        private void UseTrackCount_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                UseNothing(ResultProposal);
                ResultProposal._TagProposal.UseTrackCount = true;
                ResultProposal.Owner._TagCurrent.TrackCount = ResultProposal._TagProposal.TrackCount;
                OnUseTrackCountClicked(new MediaItemProposalListItemControlEventArgs() {Result = ResultProposal});
                AshInetConnector.LogFeature(AshInetMTBFeature.Use_TrackCount_FromProposal);
            }
        }

        /// <summary>
        /// Starts a copy drag of the cover only when the left button goes down with either Ctrl key
        /// held; otherwise it does nothing. A new PictureProposal is built from the type, picture
        /// data, source and image URL and becomes the drag payload, so a drop target receives that
        /// new object rather than the one held by the result. DoDragDrop returns only when the drag
        /// ends.
        /// </summary>
        private void Image_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    var drag = new PictureProposal(ResultProposal._PictureProposal.Type, ResultProposal._PictureProposal.PictureData, ResultProposal._PictureProposal.Source, ResultProposal._PictureProposal.ImageUrl);
                    DragDrop.DoDragDrop((DependencyObject)sender, drag, DragDropEffects.Copy);
                }
            }
        }

        /// <summary>
        /// Proposes a file name built from the proposal's artist and title. For example, artist A
        /// and title X give A-X-Cover.jpg before invalid characters are replaced with '_'. The
        /// dialog opens only when picture data exists, and the encoder is then picked from the
        /// extension of the file name the user chose.
        /// </summary>
        private void ExportCoverToFile_Click(object sender, RoutedEventArgs e)
        {
            if (ResultProposal != null)
            {
                var sfd = new System.Windows.Forms.SaveFileDialog() {Filter = ImageWorker.ImageWorker.ImageSaveFilter};
                sfd.FileName = ToolBox.PathEx.RemoveInvalidCharacters(
                    string.Format("{0}-{1}-Cover.jpg", ResultProposal._TagProposal.Artist, ResultProposal._TagProposal.Title), '_');
                if ((ResultProposal._PictureProposal != null) && (ResultProposal._PictureProposal.PictureData != null) &&
                    (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK))
                {
                    ImageWorker.ImageWorker.SaveImageAs(ResultProposal._PictureProposal.PictureData, ImageWorker.ImageWorker.ImageEncoderFormatFromFileName(sfd.FileName), sfd.FileName);
                    AshInetConnector.LogFeature(AshInetMTBFeature.Save_Cover_To_File);
                }
            }
        }
    }

    /// <summary>
    /// Carries the proposal that a control event refers to; every event raised above sets Result to
    /// the control's ResultProposal.
    /// </summary>
    public class MediaItemProposalListItemControlEventArgs : EventArgs
    {
        public IResult Result{ get; set; }
    }
}
