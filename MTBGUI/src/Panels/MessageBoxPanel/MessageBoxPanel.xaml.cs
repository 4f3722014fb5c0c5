/*
 * Builds a dialog panel from a MessageBoxDialogOptions object. The panel is its own DataContext,
 * so XAML binds to DialogOptions, DialogTypeIcon and ShowHideCheckBoxVisible. After the XAML
 * loads, one button per custom button entry is added to ButtonsStackPanel. OK and Cancel call
 * Close with true or false, and toggling the checkbox saves the application settings.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MTBGUI.Panels.MessageBoxPanel
{
  /// <summary>
  /// Interaction logic for MessageBoxPanel.xaml
  /// </summary>
  public partial class MessageBoxPanel : BasePanel
  {
    private readonly MessageBoxDialogOptions _messageBoxDialogOptions;

    /// <summary>
    /// Defaults to false, so the checkbox stays hidden unless a caller sets the property.
    /// </summary>
    public static readonly DependencyProperty ShowHideCheckBoxVisibleProperty = DependencyProperty.Register("ShowHideCheckBoxVisible", typeof(bool), typeof(MessageBoxPanel), new PropertyMetadata(false));

    public MessageBoxPanel(MainWindow owner, MessageBoxDialogOptions messageBoxDialogOptions)
      : base(owner)
    {
      DataContext = this;
      _messageBoxDialogOptions = messageBoxDialogOptions;
      InitializeComponent();
      // Runs after InitializeComponent because it needs ButtonsStackPanel and the dialog button
      // styles that the XAML creates.
      CreateCustomButtons();
    }

    public bool ShowHideCheckBoxVisible
    {
      get
      {
        return (bool)GetValue(ShowHideCheckBoxVisibleProperty);
      }
      set
      {
        SetValue(ShowHideCheckBoxVisibleProperty, value);
      }
    }

    private void CreateCustomButtons()
    {
      if (_messageBoxDialogOptions.CustomMessageBoxButtons.Any())
      {
        foreach (CustomMessageBoxButton b in _messageBoxDialogOptions.CustomMessageBoxButtons)
        {
          // Entries marked invisible still get a button, but it is collapsed and takes no layout
          // space.
          var button = new Button
          {
            MinWidth = 100,
            Height = 25,
            Visibility = b.IsVisible ? Visibility.Visible : Visibility.Collapsed,
            Content = b.Text
          };
          if (b.IsSpecialColoredButton)
          {
            // FindResource throws if the style key is not found in this panel's or the
            // application's resources.
            button.Style = this.FindResource("SpecialDialogButtonStyle") as Style;
          }
          else
          {
            button.Style = this.FindResource("DialogButtonStyle") as Style;
          }
          // Each handler captures its own entry b, since C# creates a new foreach variable on
          // every pass. The action receives the click args and this panel.
          button.Click += (sender, args) =>
                          {
                            // An entry without an action gives a button that does nothing when
                            // clicked and does not close the panel.
                            if (b.ButtonAction != null)
                            {
                              b.ButtonAction(args, this);
                            }
                          };
          ButtonsStackPanel.Children.Add(button);
        }
      }
    }

    public MessageBoxDialogOptions DialogOptions
    {
      get
      {
        return _messageBoxDialogOptions;
      }
    }

    public ControlTemplate DialogTypeIcon
    {
      get
      {
        switch (_messageBoxDialogOptions.DialogType)
        {
          case MessageBoxDialogType.Information:
            return this.FindResource("InfoIcon") as ControlTemplate;

          case MessageBoxDialogType.Error:
            return this.FindResource("ErrorIcon") as ControlTemplate;

          case MessageBoxDialogType.Question:
            return this.FindResource("QuestionIcon") as ControlTemplate;

          case MessageBoxDialogType.LuckySmiley:
            return this.FindResource("LuckySmileyIcon") as ControlTemplate;

          case MessageBoxDialogType.SadSmiley:
            return this.FindResource("SadSmileyIcon") as ControlTemplate;

          default:
            // Any dialog type not listed above falls back to the information icon.
            return this.FindResource("InfoIcon") as ControlTemplate;
        }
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

    private void DontShowThisDialogAgain_Changed(object sender, RoutedEventArgs e)
    {
      // Writes the current Settings.Default values to storage on every check or uncheck; this
      // handler changes no setting itself.
      MTBGUI.Properties.Settings.Default.Save();
    }
  }
}
