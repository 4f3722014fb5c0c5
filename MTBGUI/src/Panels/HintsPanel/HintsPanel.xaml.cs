/*
 * Shows one media item in a panel owned by MainWindow and exposes it as MediaItem for binding. Its
 * OK and Cancel buttons call BasePanel.Close with true or false.
 */
using System.Windows;
using System.Windows.Controls;

namespace MTBGUI.Panels.HintsPanel
{
  /// <summary>
  /// Interaction logic for HintsPanel.xaml
  /// </summary>
  public partial class HintsPanel : BasePanel
  {
    private readonly ALDATO.EcoSystem.IMediaItem _mediaItem;

    public HintsPanel(MainWindow owner, ALDATO.EcoSystem.IMediaItem mediaItem)
      : base(owner)
    {
      _mediaItem = mediaItem;
      InitializeComponent();
      // The panel is its own DataContext, so XAML bindings resolve MediaItem on this instance.
      DataContext = this;
    }

    public ALDATO.EcoSystem.IMediaItem MediaItem
    {
      get
      {
        return _mediaItem;
      }
    }

    private void ButtonOkClick(object sender, RoutedEventArgs e)
    {
      Close(true);
    }

    private void ButtonCancelClick(object sender, RoutedEventArgs e)
    {
      Close(false);
    }
  }
}
