using System.Windows;
using System.Windows.Controls;

namespace MTBGUI.UserControls.ProgressControl
{
  /// <summary>
  /// Interaction logic for ProgressControl.xaml
  /// </summary>
  public partial class ProgressControl : UserControl
  {
    /// <summary>
    /// Only loads its XAML; no behaviour is defined in code.
    /// </summary>
    public ProgressControl()
    {
      InitializeComponent();
    }
  }
}
