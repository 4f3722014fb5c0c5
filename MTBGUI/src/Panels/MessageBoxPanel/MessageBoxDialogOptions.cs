using System.Collections.Generic;

namespace MTBGUI.Panels.MessageBoxPanel
{
  /// <summary>
  /// What the message box shows: icon, title, message and its buttons.
  /// </summary>
  public class MessageBoxDialogOptions
  {
    public MessageBoxDialogOptions()
    {
      CustomMessageBoxButtons = new List<CustomMessageBoxButton>();
    }

    public MessageBoxDialogType DialogType { get; set; }

    public string Title { get; set; }

    public string Message { get; set; }

    public bool IsOkButtonVisible { get; set; }

    public bool IsCancelButtonVisible { get; set; }

    public bool IsYesButtonVisible { get; set; }

    public bool IsNoButtonVisible { get; set; }

    /// <summary>
    /// Buttons added after the standard ones.
    /// </summary>
    public IList<CustomMessageBoxButton> CustomMessageBoxButtons { get; private set; }
  }
}
