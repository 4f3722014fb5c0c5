/*
 * Sets up and runs the dialog that writes each song's best proposal (cover and tags) into the song
 * itself. ShowDialog stores the full and selected item lists and presets the radio buttons, then
 * blocks until the user confirms or cancels. The Save button may first ask for confirmation.
 * SaveProposals then picks a set of items from the radio buttons and copies the Use… checkbox
 * values onto each item's top result. It saves that result on a wait panel with progress updates,
 * shows a confirmation and closes the dialog with a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ALDATO.EcoSystem;
using MTBGUI.Panels.MessageBoxPanel;
using MTBGUI.Panels.WaitPanel;
using ALDATO.Data;
using Ash_Lang2.Interop;
using MTBGUI.Properties;
using ixrolia.AshInet;


namespace MTBGUI.Panels.SaveMediaProposalsPanel
{
    /// <summary>
    /// Interaction logic for SaveMediaProposalsPanel.xaml
    /// </summary>
    public partial class SaveMediaProposalsPanel : BasePanel
    {
        /// <summary>
        /// Set only by ShowDialog, so SaveProposals depends on ShowDialog having run first; both
        /// hold the collections exactly as the caller passed them.
        /// </summary>
        IEnumerable<IMediaItem> _allMediaItems;
        IEnumerable<IMediaItem> _selectedMediaItems ;

        /// <summary>
        /// The Use… flags are plain auto-properties that raise no change notification, so their
        /// defaults are set before DataContext is assigned, which is when the checkbox bindings
        /// first read them.
        /// </summary>
        public SaveMediaProposalsPanel(MainWindow owner)
            : base(owner)
        { 
            // Use all possible values as default
            UseTitle = true;
            UseArtist = true;
            UseAlbumYear = true;
            UsePicture = true;
            UseTrackNum = true;
            UseTrackCount = true;

            ClearComment = true;
            
            InitializeComponent();

            this.DataContext = this;
        }

        public bool UseTitle { get; set; }

        public bool UseArtist { get; set; }

        public bool UseAlbumYear { get; set; }

        public bool UseTrackNum { get; set; }

        public bool UseTrackCount { get; set; }
        
        public bool UsePicture { get; set; }

        public bool ClearComment { get; set; }

        /// <summary>
        /// Returns the base dialog result, which is true only when SaveProposals closes the panel
        /// after saving.
        /// </summary>
        public bool ShowDialog(bool optimizeAllPreselected, IEnumerable<IMediaItem> allMediaItems, IEnumerable<IMediaItem> selectedMediaItems)
        {
            _allMediaItems = allMediaItems;
            _selectedMediaItems = selectedMediaItems;

            // Set radio button states accordingly
            OptimizeAllRadioButton.IsChecked = optimizeAllPreselected;
            // Keeps the "selected" radio button the opposite of "all"; IsChecked was just set from
            // a bool, so the null branch is not taken here.
            OptimizeSelectedRadioButton.IsChecked = OptimizeAllRadioButton.IsChecked == null ? (bool?)null : !OptimizeAllRadioButton.IsChecked.GetValueOrDefault();

            return base.ShowDialog();
        }

        private void SaveProposals()
        {
            // Hides the panel so that only the wait panel and then the message box are visible
            // while saving runs.
            Visibility = System.Windows.Visibility.Collapsed;

            // Retrieve items to save
            IEnumerable<IMediaItem> mediaItems = null;
            if (OptimizeSongsWithoutCoverRadioButton.IsChecked != null && OptimizeSongsWithoutCoverRadioButton.IsChecked == true)
            {
                // Keeps items whose original picture object exists but reports no picture; items
                // with no original picture object are left out altogether.
                mediaItems = from item in _allMediaItems
                    where item._PictureOriginal != null && (!item._PictureOriginal.HasPicture == true)
                    select item;
                AshInetConnector.LogFeature(AshInetMTBFeature.UseBestProposals_AllWithoutCover);
            }
            else if (OptimizeAllRadioButton.IsChecked != null && OptimizeAllRadioButton.IsChecked == true)
            {
                mediaItems = _allMediaItems;
                AshInetConnector.LogFeature(AshInetMTBFeature.UseBestProposals_All);
            }
            else if (OptimizeSelectedRadioButton.IsChecked != null && OptimizeSelectedRadioButton.IsChecked == true)
            {
                mediaItems = _selectedMediaItems;
                AshInetConnector.LogFeature(AshInetMTBFeature.UseBestProposals_Selected);
            }

            // To exclude later selection changes
            mediaItems = mediaItems.ToArray();

            WaitPanel.WaitPanel.ShowWorkAndWait(Lang._("MP3CF.SaveMediaProposalsPanel.SavingProposalsText", "Saving cover & tag-information."),
                info =>
                {
                    // Count is taken from the array made above, so it matches the items the loop
                    // visits.
                    int count = mediaItems.Count();
                    int progress = 0;
                    foreach (var mediaItem in mediaItems)
                    {
                        // The first result is treated as the best one; an item with no results is
                        // skipped but still counted for progress.
                        IResult bestResult = mediaItem.Results.FirstOrDefault();
                        if (bestResult != null)
                        {
                            List<IDataIntfBase> proposedDatas = new List<IDataIntfBase>();

                            if (bestResult._PictureProposal != null)
                            {
                                // The proposal objects are changed in place, so the chosen flags
                                // remain on each item's top result after saving.
                                bestResult._PictureProposal.UsePicture = UsePicture;
                                proposedDatas.Add(bestResult._PictureProposal);
                            }

                            if (bestResult._TagProposal != null)
                            {
                                bestResult._TagProposal.UseTitle = UseTitle;
                                bestResult._TagProposal.UseArtist = UseArtist;
                                // The single album/year checkbox controls both the album field and
                                // the year field.
                                bestResult._TagProposal.UseAlbum = UseAlbumYear;
                                bestResult._TagProposal.UseYear = UseAlbumYear;
                                bestResult._TagProposal.UseTrackNum = UseTrackNum;
                                bestResult._TagProposal.UseTrackCount = UseTrackCount;
                                // When ClearComment is false, the comment text and UseComments are
                                // left as the proposal already had them.
                                if (ClearComment)
                                {
                                    bestResult._TagProposal.Comments = string.Empty;
                                    bestResult._TagProposal.UseComments = ClearComment;
                                }

                                proposedDatas.Add(bestResult._TagProposal);
                            }

                            // Receives zero, one or two proposals, depending on which parts the
                            // top result offers.
                            mediaItem.SaveProposals(proposedDatas);
                        }

                        progress += 1;

                        // Reports progress only on every seventh item, as a fraction of the total;
                        // for 20 items it reports 0.35 and 0.7, and no report is made at 20
                        // because 20 is not a multiple of 7.
                        if (progress % 7 == 0)
                        { 
                            info.Progress.Report(((Convert.ToDouble(progress)/count)));
                        }
                    }
                });

            // Show message that songs have been optimized
            var msgBox = new MessageBoxPanel.MessageBoxPanel(_owner,
                new MessageBoxDialogOptions
                {
                    DialogType = MessageBoxDialogType.Information,
                    IsCancelButtonVisible = false, IsOkButtonVisible = true,
                    Title = Lang._("MP3CF.SaveMediaProposalsPanel.ProposalsSavedTitle", "Cover"),
                    Message = Lang._("MP3CF.SaveMediaProposalsPanel.ProposalsSavedMessage", "Your cover and tag-information have been saved.")
                });
            msgBox.ShowDialog();

            // Closes with a true result, which becomes the return value of ShowDialog.
            Close(true);
        }


       
        /// <summary>
        /// Skips the confirmation when the stored setting says to hide it; otherwise saving happens
        /// only if the user answers Yes.
        /// </summary>
        private void SaveProposalsButtonClick(object sender, RoutedEventArgs e)
        {
            if (!Settings.Default.HideOptimizeSecurityQueryDialog)
            {
                var title = Lang._("MP3CF.SaveMediaProposalsPanel.ReallyOptimizeTitle", "Optimize now");
                var message = Lang._("MP3CF.SaveMediaProposalsPanel.ReallyOptimizeMessage", "Your songs will now be optimized using the highest-rated available cover, if any. This will also affect manually assigned songs.\r\nClick Yes to start optimizing now or No to cancel.");

                var messageBoxPanel = new MessageBoxPanel.MessageBoxPanel(_owner,
                    new MessageBoxDialogOptions
                        {
                        DialogType = MessageBoxDialogType.Information,
                        IsYesButtonVisible = true,
                        IsNoButtonVisible = true,
                        Title = title,
                        Message = message,
                        });
                messageBoxPanel.ShowHideCheckBoxVisible = true;
                // Two-way binding writes the "don't show again" tick straight into
                // Settings.Default, whichever button the user then clicks.
                messageBoxPanel.DoNotShowThisDialogAgainCheckBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding("HideOptimizeSecurityQueryDialog") { Mode = System.Windows.Data.BindingMode.TwoWay, Source = Settings.Default });

                if (messageBoxPanel.ShowDialog())
                {
                    SaveProposals();
                }
            }
            else
            {
                SaveProposals();
            }
        }

        /// <summary>
        /// Closes with a false result, so ShowDialog returns false and nothing is saved.
        /// </summary>
        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

      
    }
}
