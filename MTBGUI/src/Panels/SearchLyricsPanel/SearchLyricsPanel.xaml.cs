/*
 * Lets the user edit the lyrics of several songs and writes only the changed ones back. ShowDialog
 * wraps each song in a LyricsItem that holds a copy of its current lyrics and binds that list, so
 * edits change only the copies. Saving compares each copy with the song's tag, saves the changed
 * ones as tag proposals behind a wait panel, shows how many were saved and closes with true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using ALDATO.Data;
using ALDATO.EcoSystem;
using Ash_Lang2.Interop;
using MTBGUI.Panels.MessageBoxPanel;

namespace MTBGUI.Panels.SearchLyricsPanel
{
    /// <summary>
    /// Interaction logic for SearchLyricsPanel.xaml
    /// </summary>
    public partial class SearchLyricsPanel : BasePanel
    {
        List<LyricsItem> _lyricsItems;

        public SearchLyricsPanel(MainWindow owner)
            : base(owner)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the songs with the lyrics of their current tag. Returns true after saving, false on
        /// cancel.
        /// </summary>
        public bool ShowDialog(List<IMediaItem> mediaItems)
        {
            // The lyrics are copied so edits leave the tag alone until saving; the comparison in
            // SaveLyricsButtonClick relies on this copy.
            _lyricsItems = mediaItems.Select(item => new LyricsItem { MediaItem = item, Lyrics = item._TagCurrent.Lyrics }).ToList();
            SongsListBox.ItemsSource = _lyricsItems;
            // Selecting the first song gives the search button a target; with an empty list
            // nothing is selected and searching does nothing.
            SongsListBox.SelectedIndex = 0;

            return base.ShowDialog();
        }

        /// <summary>
        /// Opens a web search for the selected song's artist and title in the browser; the user
        /// pastes the lyrics found.
        /// </summary>
        private void SearchLyricsButtonClick(object sender, RoutedEventArgs e)
        {
            var lyricsItem = SongsListBox.SelectedItem as LyricsItem;
            if (lyricsItem != null)
            {
                var query = string.Format("{0} {1} lyrics", lyricsItem.MediaItem._TagCurrent.Artist, lyricsItem.MediaItem._TagCurrent.Title);
                // Escaping keeps spaces and characters such as '&' in the artist or title inside
                // the q parameter, so "A & B Song lyrics" stays one query.
                Process.Start("https://www.google.com/search?q=" + Uri.EscapeDataString(query));
            }
        }

        /// <summary>
        /// Writes the lyrics that were changed into the song files.
        /// </summary>
        private void SaveLyricsButtonClick(object sender, RoutedEventArgs e)
        {
            // The panel is hidden before the wait panel shows over the main window.
            Visibility = Visibility.Collapsed;

            // ToArray fixes the set of changed songs, and its length is the progress divisor.
            var changedItems = _lyricsItems.Where(item => item.Lyrics != item.MediaItem._TagCurrent.Lyrics).ToArray();
            int saved = 0;
            WaitPanel.WaitPanel.ShowWorkAndWait(Lang._("MP3CF.SearchLyricsPanel.SavingLyricsText", "Saving lyrics."),
                info =>
                {
                    foreach (var item in changedItems)
                    {
                        item.MediaItem.SaveProposals(new List<IDataIntfBase>
                        {
                            new TagProposal { Lyrics = item.Lyrics, UseLyrics = true }
                        });
                        saved += 1;
                        // With four changed songs this reports 0.25, 0.5, 0.75 and 1; with none
                        // the loop never runs, so there is no division by zero.
                        info.Progress.Report(Convert.ToDouble(saved) / changedItems.Length);
                    }
                });

            var msgBox = new MessageBoxPanel.MessageBoxPanel(_owner,
                new MessageBoxDialogOptions
                {
                    DialogType = MessageBoxDialogType.Information,
                    IsOkButtonVisible = true,
                    Title = Lang._("MP3CF.SearchLyricsPanel.LyricsSavedTitle", "Lyrics"),
                    Message = string.Format(Lang._("MP3CF.SearchLyricsPanel.LyricsSavedMessage", "Lyrics saved for {0} songs."), saved)
                });
            msgBox.ShowDialog();

            // True tells the caller of ShowDialog that lyrics were saved.
            Close(true);
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            Close(false);
        }
    }
}
