using System;
using System.Windows;

namespace MTBGUI.Panels.MessageBoxPanel
{
  /// <summary>
  /// An extra button of the message box. Its action gets the click and the panel, which it may
  /// close.
  /// </summary>
  public class CustomMessageBoxButton
  {
    public Action<RoutedEventArgs, MessageBoxPanel> ButtonAction { get; set; }

    public bool IsVisible { get; set; }

    public string Text { get; set; }

    /// <summary>
    /// Shown with the highlighted "SpecialDialogButtonStyle" instead of "DialogButtonStyle".
    /// </summary>
    public bool IsSpecialColoredButton { get; set; }
  }
}
