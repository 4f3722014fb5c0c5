/*
 * Gives the user several ways to add media items (a music library folder, a chosen folder, chosen
 * files, drag and drop, the AddItunesItemsPanel, or a saved big list) and hands each source to
 * MainWindowViewModel inside WaitPanel.ShowWorkAndWait. Every add path follows the same order:
 * record the feature with AshInetConnector.LogFeature, run the add with progress reporting, close
 * this panel with Close(true), then show the owner's download proposals unless the
 * HideDownloadProposalsNowDialog setting is on. The big list is a file at
 * MainWindowViewModel.BigListFilename. BigListAvailable reports whether it exists, and
 * ContinueBigListClick reloads it, either from a button or once at startup when the
 * -ContinueWithBigList switch is given.
 */
using ixrolia.AshInet;
namespace MTBGUI.Panels.AddMediaItemsPanel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using Ash_Lang2.Interop;
    using ALDATO.EcoSystem;
    using MTBGUI.Panels.MessageBoxPanel;
    using MTBGUI.Panels.WaitPanel;
    using Microsoft.Win32;
    using MediaConnector.iTunesConnector;
    using ALDATO.Data;
    using Logging;
    using ToolBox;
    using System.Threading.Tasks;

    /// <summary>
    /// Interaction logic for AddMediaItemsPanel.xaml
    /// </summary>
    public partial class AddMediaItemsPanel : BasePanel, INotifyPropertyChanged
    {
        readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Static, so the command line is checked only by the first panel created in the process,
        /// and later panels never replay the big list.
        /// </summary>
        private static bool continuewithbiglistCommandLineSwitchChecked = false;
        private string _continuewithbiglistCommandLineSwitch = "-ContinueWithBigList";

        public AddMediaItemsPanel(MainWindow owner, MainWindowViewModel mainWindowViewModel)
            : base(owner)
        {
            InitializeComponent();

            ITunesConnector = new iTunesConnector();

            DataContext = this;
            this._mainWindowViewModel = mainWindowViewModel;

            // The switch match ignores case, so "-continuewithbiglist" also triggers the reload.
            // The call goes through Dispatcher.BeginInvoke so that it runs after the constructor
            // has returned and the panel is built. It passes null sender and args, which
            // ContinueBigListClick does not read.
            if (!continuewithbiglistCommandLineSwitchChecked)
            {
                continuewithbiglistCommandLineSwitchChecked = true;

                string[] args = Environment.GetCommandLineArgs();
                if (args.Any(s => s.Equals(this._continuewithbiglistCommandLineSwitch, StringComparison.InvariantCultureIgnoreCase)))
                {
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        ContinueBigListClick(null, null);
                    }));
                }
            }
        }

        /// <summary>
        /// Defaults to false and is read through the ShowHideCheckBoxVisible wrapper below.
        /// </summary>
        public static readonly DependencyProperty ShowHideCheckBoxVisibleProperty =
            DependencyProperty.Register("ShowHideCheckBoxVisible", typeof(bool), typeof(AddMediaItemsPanel),
                                        new PropertyMetadata(false));

        public bool ShowHideCheckBoxVisible
        {
            get { return (bool)GetValue(ShowHideCheckBoxVisibleProperty); }
            set { SetValue(ShowHideCheckBoxVisibleProperty, value); }
        }

        /// <summary>
        /// Created once per panel and passed to each AddItunesItemsPanel opened from here.
        /// </summary>
        public iTunesConnector ITunesConnector { get; private set; }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region private event handlers

        /// <summary>
        /// OK and Cancel only differ in the result passed to Close, and neither adds anything.
        /// </summary>
        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            Close(true);
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

        /// <summary>
        /// Nothing happens when no view model was supplied. The returned items are passed on to the
        /// download proposals.
        /// </summary>
        private void AddFromMyMusicButtonClick(object sender, RoutedEventArgs e)
        {
            if (this._mainWindowViewModel != null)
            {
                AshInetConnector.LogFeature(AshInetMTBFeature.AddFiles_FromMyMusic);

                IEnumerable<IMediaItem> mediaItems =
                    WaitPanel.ShowWorkAndWait(MainWindow.AddingItemsText,
                                              waitDialogInfo => this._mainWindowViewModel.AddMediaFilesFromMyMusic(waitDialogInfo.Progress), null);

                Close(true);

                if (!Properties.Settings.Default.HideDownloadProposalsNowDialog)
                {
                    _owner.ShowDownloadProposalsMessageBox(mediaItems);
                }
            }
        }

        private void AddFromFolderButtonClick(object sender, RoutedEventArgs e)
        {
            // Starts at the last used path from the settings, so consecutive adds open in the same
            // place.
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.SelectedPath = Properties.Settings.Default.LastPath;
            bool? result;

            // Disables the panel while the modal dialog is open. The finally re-enables it even if
            // ShowDialog throws.
            try
            {
                IsEnabled = false;
                result = dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;
            }
            finally
            {
                IsEnabled = true;
            }

            if (result == true && this._mainWindowViewModel != null)
            {
                AshInetConnector.LogFeature(AshInetMTBFeature.AddFiles_FromFolder);

                // Updates the in-memory setting only. The settings are written to disk in
                // DontShowThisDialogAgain_Changed.
                Properties.Settings.Default.LastPath = dialog.SelectedPath;

                IEnumerable<IMediaItem> mediaItems =
                    WaitPanel.ShowWorkAndWait(MainWindow.AddingItemsText,
                                              waitDialogInfo => this._mainWindowViewModel.AddMediaItemsFromDirectory(dialog.SelectedPath, null, waitDialogInfo.Progress), null);

                Close(true);

                if (!Properties.Settings.Default.HideDownloadProposalsNowDialog)
                {
                    _owner.ShowDownloadProposalsMessageBox(mediaItems);
                }
            }
        }

        /// <summary>
        /// The feature is logged only after the dialog confirms. The other paths log before the
        /// work starts.
        /// </summary>
        private void AddFromITunesButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                AddItunesItemsPanel.AddItunesItemsPanel addItemsPanel =
                    new AddItunesItemsPanel.AddItunesItemsPanel(_owner, _mainWindowViewModel, this.ITunesConnector);
                // FillContainers must run before ShowDialog, which returns the chosen items
                // through its out parameter.
                addItemsPanel.FillContainers();

                IEnumerable<IMediaItem> mediaItems = null;
                if (addItemsPanel.ShowDialog(out mediaItems))
                {
                    Close(true);

                    if (!Properties.Settings.Default.HideDownloadProposalsNowDialog)
                    {
                        _owner.ShowDownloadProposalsMessageBox(mediaItems);
                    }

                    AshInetConnector.LogFeature(AshInetMTBFeature.AddFiles_FromITunes);
                }
            }
            catch (Exception exception)
            {
                Log<MainWindow>.LogException(exception, "", TraceEventType.Error);

                Visibility = Visibility.Visible;
                Close(true);
                throw;
            }
        }

        /// <summary>
        /// e.Data is captured by the lambda and handed to HandleDragDropFiles while the wait panel
        /// runs.
        /// </summary>
        private void DragAndDrop(object sender, DragEventArgs e)
        {
            IEnumerable<IMediaItem> mediaItems =
                    WaitPanel.ShowWorkAndWait(MainWindow.AddingItemsText,
                                              waitDialogInfo => this._mainWindowViewModel.HandleDragDropFiles(e.Data, waitDialogInfo.Progress), null);

            Close(true);

            if (!Properties.Settings.Default.HideDownloadProposalsNowDialog)
            {
                _owner.ShowDownloadProposalsMessageBox(mediaItems);
            }
        }

        /// <summary>
        /// Clicking the drop area opens its ToolTip and closes it again after about two seconds.
        /// </summary>
        private void DragNDropMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Border dragNDropBorder = sender as Border;
            if (dragNDropBorder != null)
            {
                ToolTip tooltip = dragNDropBorder.ToolTip as ToolTip;
                if (tooltip != null)
                {
                    tooltip.IsOpen = true;
                    // The delay runs on a pool thread so the UI does not block. The close is
                    // marshalled back through the Dispatcher because the ToolTip belongs to the UI
                    // thread. Faults of the task go to ContinueCollectError.
                    Task.Factory.StartNew(delegate
                                              {
                                                  Thread.Sleep(2000);
                                                  this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                                                                                                                                 {
                                                                                                                                                     tooltip.IsOpen = false;
                                                                                                                                                 }));
                                              }).ContinueCollectError();
                }
            }
        }

        private void AddFromFileButtonClick(object sender, RoutedEventArgs e)
        {
            var tTitle = Lang._("MP3CF.MainWindow.OpenFilesTitle", "Open files");
            var tFiles = Lang._("MP3CF.MainWindow.Files", "files");
            var tAllFiles = Lang._("MP3CF.MainWindow.AllFiles", "All files");
            var tSupportedMediaFiles = Lang._("MP3CF.MainWindow.SupportedMediaFiles", "Supported media files");

            // With the default texts, the filter is "Supported media files|*.mp3;*.m4a|mp3 files
            // (*.mp3)|*.mp3|m4a files (*.m4a)|*.m4a |All files (*.*)|*.*". That gives four
            // choices, and the combined mp3/m4a one is the default. Multiselect allows several
            // files to be returned at once.
            var openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                InitialDirectory = Properties.Settings.Default.LastPath,
                Filter = string.Format("{0}|*.mp3;*.m4a|mp3 {1} (*.mp3)|*.mp3|m4a {1} (*.m4a)|*.m4a |{2} (*.*)|*.*", tSupportedMediaFiles, tFiles, tAllFiles),
                Multiselect = true,
                Title = tTitle,
                CheckFileExists = true,
                CheckPathExists = true
            };

            bool? result;

            try
            {
                IsEnabled = false;
                result = openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;
            }
            finally
            {
                IsEnabled = true;
            }

            if (result == true)
            {
                // Files are added before LastPath changes. With several files selected, FileName
                // is the first one, so its folder becomes the next start directory.
                AddFromFilenames(openFileDialog.FileNames, AshInetMTBFeature.AddFiles_FromFiles);

                Properties.Settings.Default.LastPath = Path.GetDirectoryName(openFileDialog.FileName);
            }
        }
        /// <summary>
        /// Used both by the file dialog and by the big list reload. The feature argument tells the
        /// two apart in the log.
        /// </summary>
        private void AddFromFilenames(IEnumerable<string> filenames, AshInetMTBFeature ashInetFeature)
        {
            if (this._mainWindowViewModel != null)
            {
                AshInetConnector.LogFeature(ashInetFeature);

                IEnumerable<IMediaItem> mediaItems =
                    WaitPanel.ShowWorkAndWait(MainWindow.AddingItemsText,
                                              waitDialogInfo => this._mainWindowViewModel.AddMediaFileFromFileNames(new List<string>(filenames), null, waitDialogInfo.Progress), null);

                Close(true);

                if (!Properties.Settings.Default.HideDownloadProposalsNowDialog)
                {
                    _owner.ShowDownloadProposalsMessageBox(mediaItems);
                }
            }
        }
        /// <summary>
        /// Checks the file system on every read. It is only re-read by bindings when
        /// PropertyChanged is raised for it, as in ClearBigListClick.
        /// </summary>
        public bool BigListAvailable { get { return File.Exists(MainWindowViewModel.BigListFilename); } }

        /// <summary>
        /// Does nothing if the big list file is missing. The file is deserialized as a list of file
        /// paths.
        /// </summary>
        private void ContinueBigListClick(object sender, RoutedEventArgs e)
        {
            if (File.Exists(MainWindowViewModel.BigListFilename))
            {
                var filenames = Serialization.FromBinXml<List<string>>(File.ReadAllBytes(MainWindowViewModel.BigListFilename));

                // The user is asked to clear the current list only when both the saved list and
                // the current items are non-empty. Answering no keeps the current items, and the
                // saved files are added to them either way.
                if (filenames.Any() && this._mainWindowViewModel.MediaItems.Any())
                {
                    var tTitle = Lang._("MP3CF.MainWindow.ClearMediaItemsListTitle", "Security query");
                    var tMessage = Lang._("MP3CF.MainWindow.ClearMediaItemsListMessage", "You still have other songs in your list.\r\nClear the list of songs?");
                    var messageBoxPanel = new MessageBoxPanel(_owner,
                                                          new MessageBoxDialogOptions
                                                          {
                                                              DialogType = MessageBoxDialogType.Information,
                                                              IsNoButtonVisible = true,
                                                              IsYesButtonVisible = true,
                                                              Title = tTitle,
                                                              Message = tMessage,
                                                          }
                        );
                    if (messageBoxPanel.ShowDialog())
                    {
                        _owner.ClearMediaItemsList();
                    }
                }

                AddFromFilenames(filenames, AshInetMTBFeature.AddFiles_FromBigList);
            }
        }

        private void ClearBigListClick(object sender, RoutedEventArgs e)
        {
            // File.Delete does not throw when the file is already gone. The notification then lets
            // bindings see BigListAvailable turn false.
            File.Delete(MainWindowViewModel.BigListFilename);

            NotifyPropertyChanged("BigListAvailable");
        }

        /// <summary>
        /// Saves all settings, including any LastPath changes made by the folder and file dialogs.
        /// </summary>
        private void DontShowThisDialogAgain_Changed(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.Save();
        }

        #endregion
    }
}
