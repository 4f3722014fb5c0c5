using System;
using System.Windows;

namespace MTBGUI.ExceptionDialog
{
    /// <summary>
    /// Shows an exception the program could not handle: its message and full details.
    /// </summary>
    public partial class ExceptionDialog : Window
    {
        public ExceptionDialog(string title, Exception exception)
        {
            InitializeComponent();
            Title = title;
            MessageTextBlock.Text = exception.Message;
            DetailsTextBox.Text = exception.ToString();
        }

        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
