/*
 * Shows the progress of a running job. A spinner grid is visible until the first finished item
 * that has results arrives, and after that a flow control shows the most recent such items.
 * JobProgressOnItemDone queues each update onto the UI thread and then pauses the caller briefly.
 * Cancel switches the view to a stopping state and asks the view model to cancel the current job.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ALDATO.EcoSystem;
using System.Collections.ObjectModel;
using System.Windows.Media;
using ixrolia.AshInet;

namespace MTBGUI.Panels.BusyPanel
{
    /// <summary>
    /// Interaction logic for BusyPanel.xaml
    /// </summary>
    public partial class BusyPanel : BasePanel
    {
        readonly MainWindowViewModel _mainWindowViewModel;

        public BusyPanel(MainWindow owner, MainWindowViewModel mainWindowViewModel)
            : base(owner)
        {
            this._mainWindowViewModel = mainWindowViewModel;
            // MediaItemsDone is created and DataContext is set before InitializeComponent, so
            // bindings in the markup find the collection when they first resolve.
            MediaItemsDone = new ObservableCollection<IMediaItem>();

            DataContext = this;

            InitializeComponent();

            var brsh = FindResource("WhiteForegroundColorBrush") as SolidColorBrush;
            if (brsh != null)
            {
                // Fades the spinner horizontally from the theme's white foreground colour to
                // transparent. If the resource is not a SolidColorBrush, the spinner keeps its
                // markup brush.
                Spinner.Foreground = new LinearGradientBrush(brsh.Color, Colors.Transparent, 0);
            }

            ProgressGrid.IsEnabled = true;
            ProgressGrid.Visibility = Visibility.Visible;
        }

        public ObservableCollection<IMediaItem> MediaItemsDone { get; set; }
        public void JobProgressOnItemDone(IMediaItem mediaItem)
        {
            // Can be called from any thread, because the UI work is queued at Send priority
            // through the Dispatcher.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
            {
                if (mediaItem.Results.Any())
                {
                    // Trims the list to seven before adding, so at most eight items are kept. For
                    // example, with eight items, one is removed and the new one added, leaving
                    // eight.
                    while (MediaItemsDone.Count > 7)
                    {
                        MediaItemsDone.RemoveAt(0);
                    }
                    MediaItemsDone.Add(mediaItem);

                    // Selects the newest item so the flow panel moves to it.
                    ElementFlowPanel.SelectedIndex = ElementFlowPanel.Items.Count - 1;

                    var expression = this.ElementFlowPanel.GetBindingExpression(ItemsControl.ItemsSourceProperty);
                    if (expression != null)
                    {
                        expression.UpdateSource();
                    }

                    if (MediaItemsDone.Count > 0)
                    {
                        ProgressGrid.IsEnabled = false;
                        ProgressGrid.Visibility = Visibility.Hidden;
                    }
                }
            }));
            // Pauses the calling thread 100 ms after each item is queued.
            System.Threading.Thread.Sleep(100);
        }

        public MainWindowViewModel MainWindowVM { get { return this._mainWindowViewModel; } }

        #region private XAML eventhandler

        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            Close(true);
        }

        /// <summary>
        /// The button is disabled so cancel cannot be sent twice. The flow view is hidden in favour
        /// of the stopping grid while CancelCurrentJob runs.
        /// </summary>
        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                button.IsEnabled = false;
            }

            this.ElementFlowPanel.Visibility = Visibility.Hidden;
            StoppingGrid.Visibility = Visibility.Visible;
            
            this._mainWindowViewModel.CancelCurrentJob();

            AshInetConnector.LogFeature(AshInetMTBFeature.Cancel_ProposalDownload);
        }

        private void ProgressSourceUpdated(object sender, DataTransferEventArgs e)
        {
        }
        #endregion
    }
}
