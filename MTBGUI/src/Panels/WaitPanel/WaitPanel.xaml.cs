using System;
using System.Threading;
using System.Windows;

namespace MTBGUI.Panels.WaitPanel
{
    /// <summary>
    /// "Please wait" panel over the main window while work runs in the background.
    /// </summary>
    public partial class WaitPanel : BasePanel
    {
        public WaitPanel(MainWindow owner, string title)
            : base(owner)
        {
            InitializeComponent();
            TitleTextBlock.Text = title;
        }

        /// <summary>
        /// Shows <paramref name="title"/> over the main window while <paramref name="work"/> runs on
        /// the thread pool, and returns its result.
        /// </summary>
        public static TResult ShowWorkAndWait<TResult>(string title, Func<WaitDialogInfo, TResult> work, object state = null)
        {
            var panel = new WaitPanel((MainWindow)Application.Current.MainWindow, title);
            return panel.ShowWorkAndWait(work, state, CancellationToken.None);
        }

        public static void ShowWorkAndWait(string title, Action<WaitDialogInfo> work)
        {
            var panel = new WaitPanel((MainWindow)Application.Current.MainWindow, title);
            panel.ShowWorkAndWait(work, null, CancellationToken.None);
        }

        /// <summary>
        /// A double from 0 to 1 shows the share of work done.
        /// </summary>
        protected override void ShowProgress(object value)
        {
            if (value is double)
            {
                WorkProgressBar.IsIndeterminate = false;
                WorkProgressBar.Value = (double)value;
            }
        }
    }
}
