/*
 * Lets the user choose iTunes items and adds them to the main window's media list. The constructor
 * connects to iTunes, and FillContainers then loads the playlist containers behind a wait panel
 * into a tab control. Each add button reads the item collection from its Tag and filters it to all
 * items, checked items or items without a cover. It then passes the result to
 * AddiTunesMediaItemsToMediaItems, which hides the panel and reads media infos in parallel under a
 * wait panel. That method stores the added items in AddedItems and lists cloud-only items in a
 * message box, and ShowDialog with an out parameter returns AddedItems once the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Ash_Lang2.Interop;
using MTBGUI.Panels.MessageBoxPanel;
using MTBGUI.Panels.WaitPanel;
using ALDATO.EcoSystem;
using MediaConnector.Interfaces;
using MediaConnector.iTunesConnector;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace MTBGUI.Panels.AddMediaItemsPanel.AddItunesItemsPanel
{
	/// <summary>
	/// Interaction logic for AddItunesItemsPanel.xaml
	/// </summary>
	public partial class AddItunesItemsPanel
	{
		#region Private vars

		private readonly MainWindowViewModel _mainWindowViewModel;

		#endregion

		#region construction

        public AddItunesItemsPanel(MainWindow owner, MainWindowViewModel mainWindowViewModel, iTunesConnector iTunesConnector)
            : base(owner)
		{
            InitializeComponent();
            DataContext = this;
			_mainWindowViewModel = mainWindowViewModel;
			_owner = owner;
		    ITunesConnector = iTunesConnector;
		    // The connection is opened at construction time, before FillContainers asks this
		    // connector for its containers.
		    ITunesConnector.ConnectToITunes();
		}

        public iTunesConnector ITunesConnector { get; private set; }

		private IEnumerable<IMediaItem> AddedItems { get; set; }

		/// <summary>
		/// addedItems stays null unless an add handler ran the add step with non-null items before
		/// the dialog closed.
		/// </summary>
		public bool ShowDialog( out IEnumerable<IMediaItem> addedItems )
		{
			bool dialogResult = ShowDialog();
			addedItems = AddedItems;
			return dialogResult;
		}

		#endregion

		#region helper methods

		private void AddiTunesMediaItemsToMediaItems(IEnumerable<IMediaItem> mediaItems)
		{
			// The panel is hidden before the null check, so it ends up hidden even when nothing
			// gets added.
			Visibility = Visibility.Hidden;
			if (mediaItems == null || _mainWindowViewModel == null)
				return;

			string description = Lang._("MP3CF.AddItunesItemsPanel.LoadingSongInfo", "Loading song info...");
		    Action<WaitDialogInfo> work = waitDialogInfo =>
		    {
                #region Get normal mediaItems from iTunes

                // Items are split by runtime type: iTunesMediaFile items are added to the media
                // list, while iTunesMediaItem items only appear in the cloud message below.
                IEnumerable<IMediaItem> normalItems = mediaItems.Where(item => item is iTunesMediaFile);
				IEnumerable<IMediaItem> cloudItems = mediaItems.Where(item => item is iTunesMediaItem);

				if (normalItems != null)
				{
					AddedItems = _mainWindowViewModel.AddMediaItemsToMediaItems(normalItems, null, items =>
					{
						int idx = 0;
						// Only files whose media infos are not yet read are processed, which
						// avoids reading the same file twice.
						var itemsToProcess = items.OfType<iTunesMediaFile>().Where(m => m.MediaInfosRead == false).ToArray();
						double maxItems = itemsToProcess.Count();
						// At most four reads run at once, and Interlocked.Increment gives each
						// finished item its own count from 1 to n across threads.
						Parallel.ForEach(itemsToProcess, new ParallelOptions { MaxDegreeOfParallelism = 4 }, m =>
						{
							m.ReadMediaInfos();
							var i = Interlocked.Increment(ref idx);
							// Progress is reported on every 11th finished item; with 110 items,
							// reports go out at 11, 22 and so on up to 110, giving 0.1 up to 1.0.
							// The lock keeps the reports from running concurrently.
							if (i%(11) == 0)
							{
								lock (typeof (AddItunesItemsPanel))
								{
									waitDialogInfo.Progress.Report(Convert.ToDouble(i)/maxItems);
								}
							}
						});
					});
				}

				#endregion

				#region Get cloud items from iTunes (display a message that the user needs to download the items first)

				if (cloudItems != null && cloudItems.Any())
				{
					string songNames = string.Empty;
					// Builds one "Artist - Title" line per cloud item, taken from its current tag,
					// for the message text.
					songNames = cloudItems.Aggregate(songNames, (current, mediaItem) => current + (string.Format("{0} - {1}", mediaItem._TagCurrent.Artist, mediaItem._TagCurrent.Title) + Environment.NewLine));
					var messageBoxPanel = new MessageBoxPanel.MessageBoxPanel(_owner, new MessageBoxDialogOptions {
					    DialogType = MessageBoxDialogType.Information,
					    IsCancelButtonVisible = false,
					    IsOkButtonVisible = true,
					    Title = Lang._("MP3CF.MP3CF.AddItunesItemsPanel.AddItemsCloudTitle", "Information"),
					    Message = String.Format(Lang._("MP3CF.MP3CF.AddItunesItemsPanel.AddItemsCloudMessage", "To add songs from iCloud, please download them through iTunes to your harddisk first.\r\n\r\nThe songs are ({0} total):\r\n{1}"), cloudItems.Count().ToString(), songNames)
					});
					messageBoxPanel.ShowDialog();
				}

				#endregion
			};
            WaitPanel.WaitPanel.ShowWorkAndWait(description, work);
		}

		#endregion

		#region Events

		private void ButtonCancelClick( object sender, RoutedEventArgs e )
		{
			Close( false );
		}

		private void ClearCheckedButtonClick(object sender, RoutedEventArgs e)
		{
			var button = sender as Button;
			var tag = button != null ? button.Tag as IEnumerable<IMediaItem> : null;
			if (tag != null)
			{
				foreach (var item in tag)
				{
					// This is a direct cast, so an item that does not implement IiTunesMediaItem
					// throws here instead of being skipped.
					var iTunesItem = (IiTunesMediaItem)item;
					iTunesItem.Use = false;
				}
			}
		}

		private void UseAllMediaItemsInListButtonClick( object sender, RoutedEventArgs e )
		{
			var button = sender as Button;
			var tag = button != null ? button.Tag as IEnumerable<IMediaItem> : null;
			if ( tag != null )
			{
				// The dialog closes with true only when the Tag holds a media item collection;
				// otherwise nothing happens.
				AddiTunesMediaItemsToMediaItems( tag );
				Close( true );
			}
		}

        private void UseCheckedMediaItemsInListButtonClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var tag = button != null ? button.Tag as IEnumerable<IMediaItem> : null;
            if (tag != null)
            {
                // OfType drops items that do not implement IiTunesMediaItem, and the filter then
                // keeps only items whose Use flag is set.
                AddiTunesMediaItemsToMediaItems(tag.OfType<IiTunesMediaItem>().Where(item => item.Use));
                Close(true);
            }
        }

        /// <summary>
        /// A lazy iterator: media infos are read only as the sequence is enumerated, so the reads
        /// happen inside whatever code consumes it. Only iTunesMediaFile items can be yielded, and
        /// only when they have no original picture or a picture without HasPicture.
        /// </summary>
        private IEnumerable<IMediaItem> GetMediaItemsWithoutPicture(IEnumerable<IMediaItem> mediaItems)
        {
            foreach (var mediaItem in mediaItems)
            {
                if (mediaItem is iTunesMediaFile)
                {
                    if (!((iTunesMediaFile)mediaItem).MediaInfosRead)
                    {
                        ((iTunesMediaFile)mediaItem).ReadMediaInfos();
                    }

                    if (mediaItem._PictureOriginal == null || !mediaItem._PictureOriginal.HasPicture)
                    {
                        yield return mediaItem;
                    }
                }
            }
        }

        private void UseMediaItemsWithoutCover(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var tag = button != null ? button.Tag as IEnumerable<IMediaItem> : null;
            if (tag != null)
            {
                AddiTunesMediaItemsToMediaItems(GetMediaItemsWithoutPicture(tag));
            }
            // Unlike the other add handlers, this one closes with true even when the Tag holds no
            // item collection.
            Close(true);
        }

		#endregion

        #region Loading

        public void FillContainers()
        {
            // The connector's progress values are forwarded to the wait panel, and the containers
            // it returns become the tabs.
            var containers = WaitPanel.WaitPanel.ShowWorkAndWait(Lang._("MP3CF.AddItunesItemsPanel.LoadingItunes", "Loading iTunes data..."),
                                                                       info =>
                                                                       ITunesConnector.GetMediaItemContainersFilled(d => info.Progress.Report(d))
                                                                 );

            PlaylistsTabControl.ItemsSource = containers;

            // The first tab is selected only when at least one container was loaded, since an
            // empty tab control has no index 0.
            if (PlaylistsTabControl.Items.Count > 0)
            {
                PlaylistsTabControl.SelectedIndex = 0;
            }
        }

        #endregion

        #region ListBox Selected Item problem WORKAROUND

        // REMARK: This is a weird WORKAROUND for the internal listbox selecteditem problem
        // The selection does not changed when tab selection changed, so the first item is always displayed. Values are correct, but not the ListBox item selection...

        public static T GetChild<T>(DependencyObject obj) where T : DependencyObject
        {
            DependencyObject child = null;

            // Depth-first search for the first visual descendant whose type is exactly T
            // (subclasses do not match); if none is found, the as-cast yields null.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child.GetType() == typeof(T))
                {
                    break;
                }
                
                if (child != null)
                {
                    child = GetChild<T>(child);
                    if (child != null && child.GetType() == typeof(T))
                    {
                        break;
                    }    
                }
            }
            return child as T;
        }

        private void ScrollToSelectedItem(ListBox listbox)
        {
            if (listbox != null)
            {
                listbox.ScrollIntoView(listbox.SelectedItem);    
            }
        }

        #endregion

        #region Events

        private void ItunesMediaItemsListBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var listBox = (sender as ListBox);

            if (listBox != null)
            {
                // Each time a tab switch gives the list box a new data context, its selection is
                // reset to the first item and scrolled into view.
                listBox.SelectedIndex = 0;
                ScrollToSelectedItem(listBox);    
            }
        }

        #endregion
    }
}
