namespace MTBGUI.Panels.MessageBoxPanel
{
  /// <summary>
  /// Chooses the icon of the message box (see MessageBoxPanel.DialogTypeIcon).
  /// </summary>
  public enum MessageBoxDialogType
  {
    Information,
    Error,
    Question,
    LuckySmiley,
    SadSmiley
  }
}
