using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ALDATO.EcoSystem;
using Ash_Lang2.Interop;
using MTBGUI.Panels.MessageBoxPanel;
using ToolBox;

namespace MTBGUI.Panels.RenameFilesPanel
{
    /// <summary>
    /// Interaction logic for RenameFilesPanel.xaml
    /// </summary>
    public partial class RenameFilesPanel : BasePanel
    {
        List<RenameFileItem> _renameFileItems;

        public RenameFilesPanel(MainWindow owner)
            : base(owner)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the songs with the file names built from their tags. Returns true after renaming,
        /// false on cancel.
        /// </summary>
        public bool ShowDialog(List<IMediaItem> mediaItems)
        {
            _renameFileItems = mediaItems.Select(item => new RenameFileItem { MediaItem = item }).ToList();
            UpdateNewFileNames();

            return base.ShowDialog();
        }

        /// <summary>
        /// The pattern is a format string over the current tag: {0} artist, {1} title, {2} album,
        /// {3} year, {4} track number. "{4:00} {1}" gives "03 Title.mp3". Characters not allowed in
        /// file names become '_'. Tags that give the pattern nothing give no name, and the song
        /// keeps its file.
        /// </summary>
        private static string NewFileName(IMediaItem mediaItem, string pattern)
        {
            var tag = mediaItem._TagCurrent;
            try
            {
                var name = string.Format(pattern, tag.Artist, tag.Title, tag.Album, tag.Year, tag.TrackNum);
                if (name == string.Format(pattern, new object[5]))
                {
                    return null;
                }
                return PathEx.RemoveInvalidCharacters(name, '_').Trim() + mediaItem.MediaFile.FileExtension;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private void UpdateNewFileNames()
        {
            // TextChanged already fires while the XAML loads, before the songs are known.
            if (_renameFileItems == null)
            {
                return;
            }

            foreach (var item in _renameFileItems)
            {
                item.NewFileName = NewFileName(item.MediaItem, PatternTextBox.Text);
            }
            FilesListView.ItemsSource = null;
            FilesListView.ItemsSource = _renameFileItems;
        }

        /// <summary>
        /// Moves the song's file to its new name in the same folder, and the song follows. A file
        /// that exists already is never overwritten. Returns false if the song was not renamed.
        /// </summary>
        private static bool RenameFile(RenameFileItem item)
        {
            var mediaFile = item.MediaItem.MediaFile as MediaItemFileBase;
            if (mediaFile == null || string.IsNullOrWhiteSpace(Path.GetFileNameWithoutExtension(item.NewFileName)))
            {
                return false;
            }

            var newFilePath = Path.Combine(Path.GetDirectoryName(mediaFile.FilePath), item.NewFileName);
            if (string.Equals(newFilePath, mediaFile.FilePath, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (File.Exists(newFilePath))
            {
                return false;
            }

            try
            {
                File.Move(mediaFile.FilePath, newFilePath);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            mediaFile.FilePath = newFilePath;
            return true;
        }

        private void PatternTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNewFileNames();
        }

        private void RenameFilesButtonClick(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;

            var renameFileItems = _renameFileItems.ToArray();
            var notRenamed = new List<string>();
            WaitPanel.WaitPanel.ShowWorkAndWait(Lang._("MP3CF.RenameFilesPanel.RenamingFilesText", "Renaming files..."),
                info =>
                {
                    int progress = 0;
                    foreach (var item in renameFileItems)
                    {
                        if (!RenameFile(item))
                        {
                            notRenamed.Add(item.FileName);
                        }
                        progress += 1;
                        info.Progress.Report(Convert.ToDouble(progress) / renameFileItems.Length);
                    }
                });

            // The song list shows the new paths.
            CollectionViewSource.GetDefaultView(_owner.MainWindowVM.MediaItems).Refresh();

            var message = string.Format(Lang._("MP3CF.RenameFilesPanel.FilesRenamedMessage", "{0} files renamed."), renameFileItems.Length - notRenamed.Count);
            if (notRenamed.Any())
            {
                message += "\r\n\r\n" + Lang._("MP3CF.RenameFilesPanel.FilesNotRenamedMessage", "These files could not be renamed (the new name is empty or taken, or the file is in use):")
                           + "\r\n" + string.Join("\r\n", notRenamed);
            }
            var msgBox = new MessageBoxPanel.MessageBoxPanel(_owner,
                new MessageBoxDialogOptions
                {
                    DialogType = notRenamed.Any() ? MessageBoxDialogType.Error : MessageBoxDialogType.Information,
                    IsOkButtonVisible = true,
                    Title = Lang._("MP3CF.RenameFilesPanel.FilesRenamedTitle", "Rename files"),
                    Message = message
                });
            msgBox.ShowDialog();

            Close(true);
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            Close(false);
        }
    }
}
