/*
 * Presents panels as modal overlays on top of the owner window's grid, fading them in and out and
 * blurring the window behind them. A static counter shared by every panel tracks how many are
 * open: the first Show adds the blur, and once a fade-out finishes with the count at zero, the
 * blur is removed. Only the topmost panel stays enabled. ShowDialog and ShowWorkAndWait block
 * their caller by running a nested dispatcher frame, which keeps the UI thread responsive until
 * Close or the background worker ends that frame.
 */
using MTBGUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace MTBGUI.Panels
{
    using ToolBox;

    public class BasePanel : System.Windows.Controls.UserControl, IProgress<object>
    {
        #region Panel Count
        /// <summary>
        /// Shared across all panel instances. For example, after two Show calls it is 2, so closing
        /// the top panel leaves it at 1 and the blur stays on.
        /// </summary>
        static Int32 _panelsOpenCount= 0;
        #endregion Panel Count

        /// <summary>
        /// Supplies the blurred border and the grid that panels are stacked into. It is null only
        /// under the designer constructor.
        /// </summary>
        protected MainWindow _owner;

        /// <summary>
        /// Throws at runtime so that panels cannot be created without an owner.
        /// </summary>
        public BasePanel()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                throw new Exception("This constructor is only for XAML Designer, please use BasePanel(owner)");
            }
        }
        /// <summary>
        /// The panel is made focusable so that Show can give it keyboard focus. Setting
        /// FocusVisualStyle to null hides the focus rectangle.
        /// </summary>
        public BasePanel(MainWindow owner)
        {
            _owner = owner;
            this.FocusVisualStyle = null;
            this.Focusable = true;
        }
        public void Show()
        {
            _panelsOpenCount++;
            // The blur is applied only for the first open panel. Stacked panels reuse it.
            if (_panelsOpenCount == 1 && _owner.mainWindowEffectBorder.Effect == null)
            {
                _owner.mainWindowEffectBorder.IsEnabled = false;
                _owner.mainWindowEffectBorder.Effect = new BlurEffect();
            }

            //Start with the full transparency
            this.Opacity = 0;
            //Define the animation with which we will fade in the window
            DoubleAnimation fadeInAnimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(300)));
            //Define the storyboard for the animation
            Storyboard fadeInStoryboard = new Storyboard();
            //Add the animation to the storyboard
            fadeInStoryboard.Children.Add(fadeInAnimation);
            //Set the target for the animation to be the current window
            Storyboard.SetTarget(fadeInAnimation, this);
            //Set the path of the Opacity for the targeted animation
            Storyboard.SetTargetProperty(fadeInAnimation, new PropertyPath("Opacity"));
            // The condition checks that the grid is not empty, then disables the previous top
            // panel so that only the new one takes input. Non-panel children are left as they are.
            if (_owner.mainWindowGrid.Children.Count - 1 >= 0 && _owner.mainWindowGrid.Children[_owner.mainWindowGrid.Children.Count - 1] is BasePanel)
                _owner.mainWindowGrid.Children[_owner.mainWindowGrid.Children.Count - 1].IsEnabled = false;
            //Add the UserPanel Object
            _owner.mainWindowGrid.Children.Add(this);
            // Focus is taken after the panel is added, because an element outside the visual tree
            // cannot receive it.
            this.Focus();
            //Begin the animation
            fadeInStoryboard.Begin(this);
        }

        /// <summary>
        /// Set by ShowDialog and ended by the Close completion handler. Panels shown without
        /// ShowDialog leave it null.
        /// </summary>
        DispatcherFrame dispatcherFrame;
        bool _dialogResultOk;
        /// <summary>
        /// Blocks while still pumping UI messages, and returns the ok value that was passed to
        /// Close.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public bool ShowDialog()
        {
            Logging.Log<BasePanel>.LogInfo(string.Format("Showing Panel: {0}", this.GetType().Name));
            Show();
            dispatcherFrame = new DispatcherFrame();
            Dispatcher.PushFrame(dispatcherFrame);
            return _dialogResultOk;
        }
        /// <summary>
        /// Decrements the count immediately, but the blur, removal and re-enabling wait for the 150
        /// ms fade-out to finish.
        /// </summary>
        public void Close(bool ok)
        {
            Logging.Log<BasePanel>.LogInfo(string.Format("Closing Panel: {0}", this.GetType().Name));
            Logging.Log<BasePanel>.LogInfo(string.Format("Panel open count: {0}", _panelsOpenCount));

            // Keeps the count from going negative when Close runs without a matching Show.
            if (_panelsOpenCount > 0)
            {
                _panelsOpenCount--;
            }

            //Define new animation for fadeout
            DoubleAnimation fadeOutAnimation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(150)));
            //Define the fade out storyboard
            Storyboard fadeOutStoryboard = new Storyboard();
            //Add the double animation to the storyboard
            fadeOutStoryboard.Children.Add(fadeOutAnimation);
            //Set the target for the storyboard
            Storyboard.SetTarget(fadeOutAnimation, this);
            //Set the target path for the animation
            Storyboard.SetTargetProperty(fadeOutAnimation, new PropertyPath("Opacity"));
            fadeOutStoryboard.Completed += (object snd, EventArgs args) =>
            {
            Logging.Log<BasePanel>.LogInfo(string.Format("Panel open count after storyboard completed: {0}", _panelsOpenCount));
            // Zero means no other panel remains open, so the main window is unblurred and
            // re-enabled.
            if (_panelsOpenCount == 0)
            {
                _owner.mainWindowEffectBorder.IsEnabled = true;
                _owner.mainWindowEffectBorder.Effect = null;
            }
            Logging.Log<BasePanel>.LogInfo(string.Format("Removing Panel: {0}", this.GetType().Name));

            //After all, remove panel from main window control
            _owner.mainWindowGrid.Children.Remove(this);
                // After removal, the panel now on top of the grid gets its input back.
                if (_owner.mainWindowGrid.Children.Count - 1 >= 0 && _owner.mainWindowGrid.Children[_owner.mainWindowGrid.Children.Count - 1] is BasePanel)
                {
                    _owner.mainWindowGrid.Children[_owner.mainWindowGrid.Children.Count - 1].IsEnabled = true;
                    Logging.Log<BasePanel>.LogInfo(string.Format("Enable Panel: {0}", _owner.mainWindowGrid.Children[_owner.mainWindowGrid.Children.Count - 1].GetType().Name));
                }
                Logging.Log<BasePanel>.LogInfo("Updating Layout after Panel close.");
                _owner.UpdateLayout();

                // Stored before the frame ends, so ShowDialog reads the value passed to this Close
                // call.
                _dialogResultOk = ok;

                if (dispatcherFrame != null)
                {
                    dispatcherFrame.Continue = false;
                }
            };
            //Begin the closing
            fadeOutStoryboard.Begin(this);
        }

        #region Async
        /// <summary>
        /// Runs the worker on a background task while the panel is shown. The nested frame lets the
        /// UI keep animating and receive progress until the task's continuation stops the frame.
        /// </summary>
        public void ShowWorkAndWait(Action<WaitDialogInfo> worker, object state = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Show();

            DispatcherFrame frame = new DispatcherFrame();

            WaitDialogInfo waitDialogInfo = new WaitDialogInfo() { CancellationToken = cancellationToken, Progress = this, State = state };

            var task = Task.Factory.StartNew((o) => { worker((WaitDialogInfo)o); }, waitDialogInfo, cancellationToken).ContinueCollectError().
                ContinueWith((t) =>
                {
                    // Runs off the UI thread once the task chain finishes. Setting Continue lets
                    // PushFrame return.
                    frame.Continue = false;
                });
            Dispatcher.PushFrame(frame);

            // Closed with true whatever the worker's outcome.
            Close(true);
        }

        /// <summary>
        /// Same flow as the non-generic overload, but the continuation passes the worker's result
        /// through.
        /// </summary>
        public TResult ShowWorkAndWait<TResult>(Func<WaitDialogInfo, TResult> worker, object state, CancellationToken cancellationToken)
        {
            Show();

            DispatcherFrame frame = new DispatcherFrame();

            WaitDialogInfo waitDialogInfo = new WaitDialogInfo() { CancellationToken = cancellationToken, Progress = this, State = state };

            var taskCheck = Task.Factory.StartNew<TResult>((o) => { return worker((WaitDialogInfo)o); }, waitDialogInfo, cancellationToken).ContinueCollectError<TResult>().
                ContinueWith<TResult>((task) =>
                {
                    frame.Continue = false;

                    return task.Result;
                });
            Dispatcher.PushFrame(frame);

            Close(true);

            // The continuation has already completed once the frame exits, so this read returns
            // its value.
            return taskCheck.Result;
        }

        /// <summary>
        /// Only reports made from a thread other than the dispatcher's are forwarded. They are
        /// queued onto the UI thread so that ShowProgress runs there.
        /// </summary>
        void IProgress<object>.Report(object value)
        {
            if(Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    ShowProgress(value);
                }));
            }
        }

        /// <summary>
        /// Does nothing here. Derived panels override it to display the values passed to Report.
        /// </summary>
        protected virtual void ShowProgress(object value)
        { }
        #endregion Async

    }
}
