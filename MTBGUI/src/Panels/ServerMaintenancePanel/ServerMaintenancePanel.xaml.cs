/*
 * Shows a ServerStatusConfig in a panel owned by MainWindow. The config itself is the DataContext,
 * so XAML binds straight to its members. OK and Cancel call Close with true or false.
 */
using System.Windows;
using System.Windows.Controls;

namespace MTBGUI.Panels.ServerMaintenancePanel
{
  /// <summary>
  /// Interaction logic for MaintenancePanel.xaml
  /// </summary>
  public partial class ServerMaintenancePanel : BasePanel
  {
    public ServerMaintenancePanel(MainWindow owner, ALDATO.EcoSystem.ServerStatusConfig serverStatusConfig)
      : base(owner)
    {
      DataContext = serverStatusConfig;
      InitializeComponent();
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
