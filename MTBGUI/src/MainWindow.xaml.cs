/*
 * Code-behind for the main window of a song-tagging application. It holds a MainWindowViewModel
 * whose MediaItems collection feeds MediaItemFilesListBox, and it turns selection changes, toolbar
 * commands, drag-and-drop and proposal clicks into calls on that view model and on modal panels
 * built from MessageBoxDialogOptions. Background messages arrive through the static
 * MessageToGuiProxy.Message event, are marshalled onto the dispatcher and routed by MsgIdent to
 * either a dedicated licensing dialog or a generic message box. Window geometry, sort choice, the
 * jump-to-next toggle and album mode are loaded in the constructor and written back by
 * MainWindowClosing. The AshInet context-menu entries are built after load because they need the
 * window handle.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Ash_Lang2;
using Ash_Lang2.Interop;
using ALDATO.EcoSystem;
using ALDATO.Licensing;
using Logging;
using ALDATO.Data;
using MTBGUI;
using MTBGUI.Panels;
using MTBGUI.Panels.AboutPanel;
using MTBGUI.Panels.AddMediaItemsPanel;
using MTBGUI.Panels.BusyPanel;
using MTBGUI.Panels.HintsPanel;
using MTBGUI.Panels.MessageBoxPanel;
using MTBGUI.Panels.RenameFilesPanel;
using MTBGUI.Panels.SaveMediaProposalsPanel;
using MTBGUI.Panels.SearchLyricsPanel;
using MTBGUI.Panels.ServerMaintenancePanel;
using MTBGUI.Panels.SettingsPanel;
using MTBGUI.Panels.WaitPanel;
using MTBGUI.UserControls.DetailsPanel;
using MTBGUI.UserControls.MediaItemListItemControl;
using MTBGUI.UserControls.MediaItemProposalListItemControl;
using MTBGUI.UserControls.SimpleMediaPlayerControl;
using ixrolia.AshInet;
using ToolBox;
using UserControls;
using UIElement = System.Windows.UIElement;
using LicenseManager = ALDATO.Licensing.LicenseManager;

namespace MTBGUI
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Win32 API
        /// <summary>
        /// Win32 EnableWindow switches mouse and keyboard input to the window with the given handle
        /// on or off. Its return value reports whether the window was disabled before the call.
        /// </summary>
        [DllImport("user32", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool EnableWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool bEnable);
        #endregion
        #region public static properties

        /// <summary>
        /// Set once in the constructor. The window is its own DataContext, so XAML bindings reach
        /// the view model through this property path.
        /// </summary>
        public MainWindowViewModel MainWindowVM { get; private set; }

        #endregion

        #region .ctor
        /// <summary>
        /// LoadSettings must come after InitializeComponent because it writes to named controls
        /// created there. The view model must exist before any handler that reads MainWindowVM can
        /// run.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // The view model receives the SynchronizationContext of the thread running this
            // constructor, which is the window's UI thread.
            this.MainWindowVM = new MainWindowViewModel(SynchronizationContext.Current);
            this.DataContext = this;
            // Load window-settings from user.config
            this.LoadSettings();
            // Both the current thread and the dispatcher's thread are raised to AboveNormal. When
            // the window is built on its dispatcher thread, these are the same thread.
            Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
            Dispatcher.CurrentDispatcher.Thread.Priority = ThreadPriority.AboveNormal;
            // Delete removes the selected songs and is enabled only while at least one song is
            // selected. Paste takes a cover image from the clipboard and is enabled only while the
            // clipboard holds an image.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, this.DeleteExecuted, this.DeleteCanExecute));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, this.PasteExecuted, this.PasteCanExecute));
            MainWindowVM.TooMuchMediaItemsToAdd += this.MainWindowVM_TooMuchMediaItemsToAdd;
            // MainWindowVmOnProcessWorkerMessage moves its work onto this window's dispatcher, so
            // it does not matter which thread raises MessageToGuiProxy.Message.
            MessageToGuiProxy.Message += MainWindowVmOnProcessWorkerMessage;
            AshLangManager.LanguageChanged += AshLangManager_LanguageChanged;
            Loaded += OnLoaded;
            Closing += MainWindow_Closing;
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            ProcessWorker.HandleClosing();
        }

        #endregion

        #region event handlers

        /// <summary>
        /// After a language switch, the connector receives the new language ID, the AshInet menu
        /// headers are refreshed, and the album-mode combo box is made to re-read its localised
        /// item texts.
        /// </summary>
        private void AshLangManager_LanguageChanged(object sender, EventArgs e)
        {
            AshInetConnector.SetProductLanguage(AshLangManager.CurrentLanguage.FullID);
            this.UpdateContextMenusText();

            // Neu hier damit er die Binding-Values neu auswertet.
            var selectedIndex = this.AlbumModeComboBox.SelectedIndex;
            // Passing through -1 makes both assignments a real change, so SelectionChanged fires
            // even though the final index is the one it started with. If
            // ModeComboBox_SelectionChanged is attached to this box, AlbumModeActive briefly
            // becomes false and is then set back when album mode was on.
            this.AlbumModeComboBox.SelectedIndex = -1;
            this.AlbumModeComboBox.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Refreshes the header text of every AshInetMenuItemControl in the settings context menu.
        /// Separators and other kinds of entries are skipped by the type test in
        /// UpdateContextMenuLanguage.
        /// </summary>
        public void UpdateContextMenusText()
        {
            this.UpdateContextMenuLanguage(this.AshInetSettingsContextMenu);
            this.UpdateContextMenuLanguage(this.AshInetSettingsContextMenu);
        }

        private void UpdateContextMenuLanguage(ContextMenu contextMenu)
        {
            foreach (var item in contextMenu.Items)
            {
                var menuItemControl = item as AshInetMenuItemControl;
                if (menuItemControl != null)
                {
                    menuItemControl.RefreshHeader();
                }
            }
        }

        /// <summary>
        /// Routes a background message by MsgIdent. ServerMaintenance,
        /// CreditsLimitedByServerAccount and CreditsExpired open their own dialogs and return; so
        /// do LicenseExpiresSoon, KeyNew and KeyRenewed, but only for the full version. For any
        /// other version, those three are dropped with no dialog at all. Every remaining ident
        /// falls through to a generic box. Its text comes from MessageToGUIMessages and is
        /// formatted with args.Args, and it always carries a contact button.
        /// </summary>
        private void MainWindowVmOnProcessWorkerMessage(MessageToGuiEventArgs args)
        {
            // Invoke is synchronous at Normal priority, so the thread that raised the message
            // waits until this whole block, including the dialog call, has returned.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (args.MsgIdent == "ServerMaintenance")
                {
                    // For ServerMaintenance the first argument must be a ServerStatusConfig. Any
                    // other type makes this cast throw inside the dispatcher call.
                    var serverStatusConfig = (ServerStatusConfig)args.Args[0];
                    this.ShowServerMaintenanceDialog(serverStatusConfig);
                    return;
                }
                else
                    if (args.MsgIdent == "CreditsLimitedByServerAccount")
                    {
                        // Three outcomes. The full version gets the support-only dialog.
                        // Otherwise, a null or empty LicenseManager.RegKey leads to the trial
                        // dialog, and a set key leads to the dialog saying that key's downloads
                        // are used up.
                        if (AshInetConnector.VersionType() == AshInetVersionType.FullVersion)
                        {
                            this.ShowCreditsLimitedByServerAccountFullVersionDialog();
                            return;                            
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(LicenseManager.RegKey))
                            {
                                this.ShowCreditsLimitedByServerAccountTrialVersionDialog();
                                return;
                            }
                            else
                            {
                                this.ShowCreditsLimitedByServerAccountNoMoreCredits();
                                return;
                            }
                        }
                    }
                    else
                        if (args.MsgIdent == "CreditsExpired")
                        {
                            this.ShowCreditsExpiredDialog(args);
                            return;
                        }
                        else
                            if (args.MsgIdent == "LicenseExpiresSoon" && AshInetConnector.VersionType() == AshInetVersionType.FullVersion)
                            {
                                this.ShowLicenseExpiresSoonDialog(args);
                                return;
                            }
                            else
                                if (args.MsgIdent == "LicenseExpiresSoon" && AshInetConnector.VersionType() != AshInetVersionType.FullVersion)
                                {
                                    return;
                                }
                                else
                                    if (args.MsgIdent == "AccessPermissionDenied")
                                    {
                                        // AccessPermissionDenied does not return here. Clearing
                                        // IsError only turns the generic box below from an error
                                        // box into an information box.
                                        args.IsError = false;
                                    }
                // KeyNew and KeyRenewed get the special dialog only for the full version. The next
                // block returns for every other version, so neither ident ever reaches the generic
                // box.
                if (args.MsgIdent == "KeyNew" || args.MsgIdent == "KeyRenewed")
                {
                    if (AshInetConnector.VersionType() == AshInetVersionType.FullVersion)
                    {
                        this.ShowKeyNewOrRenewedDialog(args);
                        return;
                    }
                }

                if (args.MsgIdent == "KeyNew" || args.MsgIdent == "KeyRenewed")
                {
                    if (AshInetConnector.VersionType() != AshInetVersionType.FullVersion)
                    {
                        return;
                    }
                }
                //short TrialUserDidNotStartAJob but normaly finished
                if (args.MsgIdent == "TrialUserDidNotStartAJob")
                {
                    args.IsError = false;
                }
                // TooManyDevicesPerKey is forced to an error box and is the only ident that gets
                // the extra buy button besides the contact button.
                var buybutton = false; 
                if (args.MsgIdent == "TooManyDevicesPerKey")
                {
                    buybutton = true;
                    args.IsError = true;
                }

                string titleText;
                // MessageByIdent returns the message text for the ident and puts its title into
                // titleText. The error flag is passed along with the ident to the lookup.
                var messageText = MessageToGUIMessages.MessageByIdent(args.MsgIdent, out titleText, isError: args.IsError);
                try
                {
                    if (args.Args != null)
                    {
                        // The text may contain {0}-style placeholders filled from args.Args. If
                        // the placeholders and arguments do not match, string.Format throws, and
                        // the unformatted text is shown with a marker appended. Example: the text
                        // "{0} of {1}" with a single argument raises FormatException and ends in "
                        // [err in Arguments]".
                        messageText = string.Format(messageText, args.Args);
                    }
                }
                catch
                {
                    messageText += " [err in Arguments]";
                }

                var messageDialogOptions = new MessageBoxDialogOptions
                {
                    DialogType = args.IsError ? MessageBoxDialogType.Error : MessageBoxDialogType.Information,
                    IsOkButtonVisible = true,
                    Title = titleText,
                    Message = messageText
                };

                // Both labels are looked up on every message, so they follow the current language.
                var _contactTeam = Lang._("MP3CF.MainWindow.ContactSupportText", "Contact support");
                var _buynow = Lang._("MP3CF.MainWindow.GenericBuyNowText", "Buy now");

                // The contact button sends the trace log files and the application's user debug
                // info as a problem report, then closes the box.
                messageDialogOptions.CustomMessageBoxButtons.Add(new CustomMessageBoxButton
                {
                    ButtonAction = (btnargs, panel) =>
                    {
                        AshInetConnector.SendProblemReport(TraceListenerSIFile.GetLogFilesFromTraceInstance(), ((App)Application.Current).GetUserDebugInfo());
                        panel.Close(true);
                    },
                    IsVisible = true,
                    Text = _contactTeam
                });

                if (buybutton)
                {
                    messageDialogOptions.CustomMessageBoxButtons.Add(new CustomMessageBoxButton
                    {
                        IsSpecialColoredButton = true,
                        ButtonAction = (_args, panel) =>
                        {
                            // The buy page gets the reg key and a position tag naming this button
                            // as its query. RegKey can be empty for a trial without a key.
                            AshInetConnector.OpenWebTargetInBrowser("buynow", "x-regkey=" + LicenseManager.RegKey + "&x-pos=button_buynow_generic");
                            panel.Close(true);
                        },
                        IsVisible = true,
                        Text = _buynow
                    });
                }

                var messageBoxPanel = new MessageBoxPanel(this, messageDialogOptions);
                messageBoxPanel.ShowDialog();
            }));
        }

        /// <summary>
        /// Builds a positive LuckySmiley box with only an OK button. The text comes from the
        /// ident's message, formatted directly with args.Args.
        /// </summary>
        private void ShowKeyNewOrRenewedDialog(MessageToGuiEventArgs args)
        {
            string titleText;
            var messageText = string.Format(MessageToGUIMessages.MessageByIdent(args.MsgIdent, out titleText, isError: args.IsError), args.Args);


            var messageDialogOptions = new MessageBoxDialogOptions
            {
                DialogType = MessageBoxDialogType.LuckySmiley,
                IsOkButtonVisible = true,
                Title = titleText,
                Message = messageText
            };

            var messageBoxPanel = new MessageBoxPanel(this, messageDialogOptions);
            messageBoxPanel.ShowDialog();
        }

        /// <summary>
        /// Offers three custom buttons. Decline closes the box. Contact sends a problem report and
        /// leaves the box open. Renew opens the renewlic target, tagged as coming from the
        /// expires-soon dialog, and closes the box.
        /// </summary>
        private void ShowLicenseExpiresSoonDialog(MessageToGuiEventArgs args)
        {
            string titleText;
            var messageText = string.Format(MessageToGUIMessages.MessageByIdent(args.MsgIdent, out titleText, isError: args.IsError), args.Args);

            var _noThanks = Lang._("MP3CF.MainWindow.NoThankYou", "No, thank you!");
            var _contactTeam = Lang._("MP3CF.MainWindow.CreditsExpireSoonContactSupport", "Contact team");
            var _buynow = Lang._("MP3CF.MainWindow.CreditsExpiredBuyNow", "Renew license");

            var messageDialogOptions = new MessageBoxDialogOptions
            {
                DialogType = MessageBoxDialogType.SadSmiley,
                Title = titleText,
                Message = messageText
            };

            messageDialogOptions.CustomMessageBoxButtons.Add(new CustomMessageBoxButton
            {
                ButtonAction = (_args, panel) =>
                {
                    panel.Close(true);
                },
                IsVisible = true,
                Text = _noThanks
            });
            messageDialogOptions.CustomMessageBoxButtons.Add(new CustomMessageBoxButton
            {
                ButtonAction = (_args, panel) =>
                {
                    AshInetConnector.SendProblemReport(TraceListenerSIFile.GetLogFilesFromTraceInstance(), ((App)Application.Current).GetUserDebugInfo());
                },
                IsVisible = true,
                Text = _contactTeam
            });
            messageDialogOptions.CustomMessageBoxButtons.Add(new CustomMessageBoxButton
            {
                IsSpecialColoredButton = true,
                ButtonAction = (_args, panel) =>
                {
                    AshInetConnector.OpenWebTargetInBrowser("renewlic", "x-regkey=" + LicenseManager.RegKey + "&x-pos=button_renew_expiressoon");
                    panel.Close(true);
                },
                IsVisible = true,
                Text = _buynow
            });
            var messageBoxPanel = new MessageBoxPanel(this, messageDialogOptions);
            messageBoxPanel.ShowDialog();
        }

        /// <summary>
        /// Uses fixed localised texts instead of an ident lookup. Shows a Cancel button plus a
        /// contact button; the contact button sends a problem report without closing the box.
        /// </summary>
        private void ShowCreditsLimitedByServerAccountFullVersionDialog()
        {

            var _titleText = Lang._("MP3CF.MainWindow.ErrByIdent.CreditsLimitedByServerAccountFullVersionTitle", "A problem with your license occurred");
            var _messageText = Lang._("MP3CF.MainWindow.ErrByIdent.CreditsLimitedByServerAccountFullVersionMessage", "A unexpected error has occurred. Please contact our support team.");
            var _contactTeam = Lang._("MP3CF.MainWindow.CreditsLimitedByServerAccountFullVersionContactSupport", "Contact team");


            var messageDialogOptions = new MessageBoxDialogOptions
            {
                DialogType = MessageBoxDialogType.SadSmiley,
                IsCancelButtonVisible = true,
                Title = _titleText,
                Message = _messageText
            };

            messageDialogOptions.CustomMessageBoxButtons.Add(new CustomMessageBoxButton
            {
                ButtonAction = (_args, panel) =>
                {
                    AshInetConnector.SendProblemReport(TraceListenerSIFile.GetLogFilesFromTraceInstance(), ((App)Application.Current).GetUserDebugInfo());
                },
                IsVisible = true,
                Text = _contactTeam
            });

            var messageBoxPanel = new MessageBoxPanel(this, messageDialogOptions);
            messageBoxPanel.ShowDialog();
        }

        /// <summary>
        /// The message text is a fixed localised string, not formatted. The limits it states are
        /// not read from LicenseManager, unlike the numbers in ShowTrialModeMessageBox.
        /// </summary>
        private void ShowCreditsLimitedByServerAccountTrialVersionDialog()
        {
            var _titleText = Lang._("MP3CF.MainWindow.ErrByIdent.CreditsLimitedByServerAccountTrialVersionTitle", "Trial mode almost over");
            var _messageText = Lang._("MP3CF.MainWindow.ErrByIdent.CreditsLimitedByServerAccountTrialVersionMessage", "In trial mode, you may only download and apply a maximum of 50 covers including song tag information to your music collection.\r\n\r\nTip: Use Activation Wizard to extend your trial period and increase this maximum to 100.\r\n\r\nTo enjoy the full and unrestricted functionality of Pelmerel MP3 Cover Finder for one year, click \"Buy Now\" below.\r\n\r\nDo you have questions, suggestions or requests for Pelmerel MP3 Cover Finder? No problem, we are always happy to help! Select \"Contact team\" to contact our support team.\r\n\r\nHave fun using Pelmerel MP3 Cover Finder!");

            var _noThanks = Lang._("MP3CF.MainWindow.CreditsLimitedByServerAccountTrialVersionNoThankYou", "No, thank you!");
            var _contactTeam = Lang._("MP3CF.MainWindow.CreditsLimitedByServerAccountTrialVersionContactSupport", "Contact team");
            var _buynow = Lang._("MP3CF.MainWindow.CreditsLimitedByServerAccountTrialVersionBuyNow", "Buy now");

            var messageDialogOptions = new MessageBoxDialogOptions
            {
                DialogType = MessageBoxDialogType.SadSmiley,
                Title = _titleText,
                Message = _messageText
            };

            messageDialogOptions.CustomMessageBoxButtons.Add(new CustomMessageBoxButton
            {
                ButtonAction = (_args, panel) =>
                {
                    panel.Close(true);
                },
                IsVisible = true,
                Text = _noThanks
            });
            messageDialogOptions.CustomMessageBoxButtons.Add(new CustomMessageBoxButton
            {
                ButtonAction = (_args, panel) =>
                {
                    AshInetConnector.SendProblemReport(TraceListenerSIFile.GetLogFilesFromTraceInstance(), ((App)Application.Current).GetUserDebugInfo());
                },
                IsVisible = true,
                Text = _contactTeam
            });
            messageDialogOptions.CustomMessageBoxButtons.Add(new CustomMessageBoxButton
            {
                IsSpecialColoredButton = true,
                ButtonAction = (_args, panel) =>
                {
                    // The same button_buynow_trial position tag is used by
                    // ShowCreditsLimitedByServerAccountNoMoreCredits and ShowTrialModeMessageBox,
                    // so these requests carry the same tag.
                    AshInetConnector.OpenWebTargetInBrowser("buynow", "x-regkey=" + LicenseManager.RegKey + "&x-pos=button_buynow_trial");
                    panel.Close(true);
                },
                IsVisible = true,
                Text = _buynow
            });
            var messageBoxPanel = new MessageBoxPanel(this, messageDialogOptions);
            messageBoxPanel.ShowDialog();
        }

        /// <summary>
        /// Shown when the credits limit is hit on a non-full version that already has a
        /// registration key. Offers decline, contact and buy buttons; only decline and buy close
        /// the box.
        /// </summary>
        private void ShowCreditsLimitedByServerAccountNoMoreCredits()
        {
            var _titleText = Lang._("MP3CF.MainWindow.ErrByIdent.ShowCreditsLimitedByServerAccountNoMoreCreditsTitle", "Download limit reached");
            var _messageText = Lang._("MP3CF.MainWindow.ErrByIdent.ShowCreditsLimitedByServerAccountNoMoreCreditsMessage", "Thank you for using Pelmerel MP3 Cover Finder.\r\n\r\nWe hope you enjoyed using the program.\r\nYou have reached your maximum number of cover downloads.\r\nTo continue downloading, please renew your license.\r\nPlease also tell us your comments and suggestions so we can continue to improve the application.\r\n\r\nThank you very much.");

            var _noThanks = Lang._("MP3CF.MainWindow.ShowCreditsLimitedByServerAccountNoMoreCreditsNoThankYou", "No, thank you!");
            var _contactTeam = Lang._("MP3CF.MainWindow.ShowCreditsLimitedByServerAccountNoMoreCreditsContactSupport", "Contact team");
            var _buynow = Lang._("MP3CF.MainWindow.ShowCreditsLimitedByServerAccountNoMoreCreditsBuyNow", "Buy now");

            var messageDialogOptions = new MessageBoxDialogOptions
            {
                DialogType = MessageBoxDialogType.SadSmiley,
                Title = _titleText,
                Message = _messageText
            };

            messageDialogOptions.CustomMessageBoxButtons.Add(new CustomMessageBoxButton
            {
                ButtonAction = (_args, panel) =>
                {
                    panel.Close(true);
                },
                IsVisible = true,
                Text = _noThanks
            });
            messageDialogOptions.CustomMessageBoxButtons.Add(new CustomMessageBoxButton
            {
                ButtonAction = (_args, panel) =>
                {
                    AshInetConnector.SendProblemReport(TraceListenerSIFile.GetLogFilesFromTraceInstance(), ((App)Application.Current).GetUserDebugInfo());
                },
                IsVisible = true,
                Text = _contactTeam
            });
            messageDialogOptions.CustomMessageBoxButtons.Add(new CustomMessageBoxButton
            {
                IsSpecialColoredButton = true,
                ButtonAction = (_args, panel) =>
                {
                    AshInetConnector.OpenWebTargetInBrowser("buynow", "x-regkey=" + LicenseManager.RegKey + "&x-pos=button_buynow_trial");
                    panel.Close(true);
                },
                IsVisible = true,
                Text = _buynow
            });
            var messageBoxPanel = new MessageBoxPanel(this, messageDialogOptions);
            messageBoxPanel.ShowDialog();
        }

        /// <summary>
        /// Formats the ident's text with args.Args and offers decline, contact and renew. Renew
        /// uses the renewlic target with a position tag that differs from the one in the
        /// expires-soon dialog.
        /// </summary>
        private void ShowCreditsExpiredDialog(MessageToGuiEventArgs args)
        {
            string titleText;
            var messageText = string.Format((MessageToGUIMessages.MessageByIdent(args.MsgIdent, out titleText, isError: args.IsError)), args.Args);

            var _noThanks = Lang._("MP3CF.MainWindow.CreditsExpiredNoThankYou", "No, thank you!");
            var _contactTeam = Lang._("MP3CF.MainWindow.CreditsExpiredContactSupport", "Contact team");
            var _buynow = Lang._("MP3CF.MainWindow.CreditsExpiredExtendSubscription", "Renew license");

            var messageDialogOptions = new MessageBoxDialogOptions
            {
                DialogType = MessageBoxDialogType.SadSmiley,
                Title = titleText,
                Message = messageText
            };

            messageDialogOptions.CustomMessageBoxButtons.Add(new CustomMessageBoxButton
            {
                ButtonAction = (_args, panel) =>
                {
                    panel.Close(true);
                },
                IsVisible = true,
                Text = _noThanks
            });
            messageDialogOptions.CustomMessageBoxButtons.Add(new CustomMessageBoxButton
            {
                ButtonAction = (_args, panel) =>
                {
                    AshInetConnector.SendProblemReport(TraceListenerSIFile.GetLogFilesFromTraceInstance(), ((App)Application.Current).GetUserDebugInfo());
                },
                IsVisible = true,
                Text = _contactTeam
            });
            messageDialogOptions.CustomMessageBoxButtons.Add(new CustomMessageBoxButton
            {
                IsSpecialColoredButton = true,
                ButtonAction = (_args, panel) =>
                {
                    AshInetConnector.OpenWebTargetInBrowser("renewlic", "x-regkey=" + LicenseManager.RegKey + "&x-pos=button_renew_creditsexpired");
                    panel.Close(true);
                },
                IsVisible = true,
                Text = _buynow
            });

            var messageBoxPanel = new MessageBoxPanel(this, messageDialogOptions);
            messageBoxPanel.ShowDialog();
        }

        /// <summary>
        /// Starts ProcessWorker on a background task, hides four debug menu items, and queues the
        /// start-up dialog. The task and the dialog queue do not wait for each other.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // we create it to evaluate the "Single instance app" and quit with OperationCanceledException when better an instance is alive
                    ALDATO.EcoSystem.ProcessWorker.Instance(true).ToString();
                }
                catch (System.ServiceModel.FaultException fex)
                {
                    Log<MainWindow>.LogException(fex);
                    // The FaultException's code name is handed to DoMessage. Throwing
                    // OperationCanceledException then marks this fault as already reported.
                    // Because the task was started without a cancellation token, it still ends as
                    // Faulted, with this exception as its inner exception.
                    MessageToGuiProxy.DoMessage(true, fex.Code.Name);
                    throw new OperationCanceledException();
                }
            }).ContinueWith(task =>
            {
                // Only faults other than that OperationCanceledException reach the user, through
                // DoMessage with the base exception's message. Successful tasks and
                // already-reported faults show nothing.
                if (task.IsFaulted && task.Exception != null && !(task.Exception.InnerExceptions.FirstOrDefault() is OperationCanceledException))
                {
                    MessageToGuiProxy.DoMessage(true, task.Exception.GetBaseException().Message);
                }
            });

            this.mnuCreateScoringSettingsXML.Visibility = Visibility.Collapsed;
            this.mnuWriteSampleServerConfig.Visibility = Visibility.Collapsed;
            this.mnuTestException.Visibility = Visibility.Collapsed;
            this.mnuCollectGarbage.Visibility = Visibility.Collapsed;
            // ApplicationIdle priority runs ShowDialogsAfterShow only after the dispatcher has
            // finished its pending layout and render work, so the dialog opens over an already
            // drawn window.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(this.ShowDialogsAfterShow));
        }

        /// <summary>
        /// Opens the add-songs panel with its hide checkbox visible. It is skipped when the window
        /// is already closing or when HideAddSongsDialog is set.
        /// </summary>
        public void ShowDialogsAfterShow()
        {
            if (!this.IsShuttingDown && !Properties.Settings.Default.HideAddSongsDialog)
            {
                var addMediaItemsPanel = new AddMediaItemsPanel(this, this.MainWindowVM) { ShowHideCheckBoxVisible = true };
                addMediaItemsPanel.ShowDialog();
            }
        }

        public FrameworkElement MainContentElement
        {
            get { return this.mainWindowEffectBorder; }
        }

        /// <summary>
        /// Informs the user that the list limit cut a batch short. The remainder is described in
        /// the message text as going to a wait list.
        /// </summary>
        private void MainWindowVM_TooMuchMediaItemsToAdd(object sender, TooMuchMediaItemsEventArgs e)
        {
            var titleText = Lang._("MP3CF.MainWindow.TooMuchItemsToAddTitle", "Too many items");
            // {0} is the cap, {1} the number of free slots before adding, and {2} the number of
            // songs requested. Example: with a cap of 500, 420 songs listed and 200 dropped, the
            // text says the first 80 of your 200 songs were added.
            var messageText = Lang._("MP3CF.MainWindow.TooMuchItemsToAddMessage", "Due to performance reasons, you can only have {0} songs in your processing list. The first {1} of your {2} songs have been added to the list.\r\nThe rest of your songs will be stored in a wait list so you can process these songs later.");

            var messageBoxPanel =
                new MessageBoxPanel(this, new MessageBoxDialogOptions
                    {
                        DialogType = MessageBoxDialogType.Information,
                        IsOkButtonVisible = true,
                        Title = titleText,
                        Message = string.Format(messageText, e.MaxMediaItemsCount, e.MaxMediaItemsCount - e.MediaItemsCountBeforeAdd, e.MediaItemsToAddCount)
                    });
            messageBoxPanel.ShowDialog();
        }

        public bool AshInetDlgIsOpen { get; set; }

        /// <summary>
        /// Appends the connector's menu entries to contextMenu in order. Real items become
        /// AshInetMenuItemControl entries with icon, header and click action, and an item whose ID
        /// is already present is skipped. A separator left at the very end is removed after each
        /// batch.
        /// </summary>
        private void AddContextMenu(ContextMenu contextMenu, IEnumerable<AshInetMenuItem> menuItems)
        {
            foreach (var menuItem in menuItems)
            {
                switch (menuItem.ID)
                {
                    // Separators are always appended, even when they repeat. Only real menu items
                    // are checked for duplicates.
                    case AshInetMenuID.Seperator:
                        {
                            var separator = new Separator();
                            contextMenu.Items.Add(separator);
                            break;
                        }
                    default:
                        {
                            var control = new AshInetMenuItemControl
                            {
                                MenuItem = menuItem,
                                Icon = new System.Windows.Controls.Image
                                {
                                    Source = menuItem.Image
                                }
                            };
                            control.RefreshHeader();
                            // The click handler captures menuItem from this loop iteration. It
                            // executes the item and reacts to the returned AshInetResult: CloseApp
                            // shuts down the WPF application, and RestartApplication uses the
                            // WinForms restart.
                            control.Click += (sender, args) =>
                            {
                                var result = menuItem.Execute();

                                switch (result)
                                {
                                    case AshInetResult.CloseApp:
                                        Application.Current.Shutdown();
                                        break;
                                    case AshInetResult.RestartApplication:
                                        System.Windows.Forms.Application.Restart();
                                        break;
                                }

                                // InetBuy refreshes the key whatever the result; InetBuyStage only
                                // refreshes it after Ok. IDs are compared by their enum name,
                                // ignoring case. A refresh reloads RegKey from the connector,
                                // re-reads the licence status and updates the view model's trial
                                // flag.
                                if (menuItem.ID.ToString().Equals("InetBuy", StringComparison.InvariantCultureIgnoreCase)
                                    || (menuItem.ID.ToString().Equals("InetBuyStage", StringComparison.InvariantCultureIgnoreCase) && result == AshInetResult.Ok))
                                {
                                    LicenseManager.RegKey = AshInetConnector.GetRegistrationKey();
#pragma warning disable 1744
                                    LicenseManager.GetStatusInfo();
                                    this.MainWindowVM.UpdateIsTrialVersion();
#pragma warning restore 1744
                                }
                                // Reactivates the main window after the item's action has run.
                                this.Activate();
                            };
                            var alreadyExists = false;
                            // Compares IDs against the AshInetMenuItemControl entries already in
                            // the menu. An ID returned by more than one of the three connector
                            // menus therefore appears once, at its first position.
                            foreach (var item in contextMenu.Items.OfType<AshInetMenuItemControl>())
                            {
                                alreadyExists = item.MenuItem.ID == control.MenuItem.ID;
                                if (alreadyExists)
                                {
                                    break;
                                }
                            }
                            if (!alreadyExists)
                            {
                                contextMenu.Items.Add(control);
                            }
                            break;
                        }
                }
            }

            {
                // This runs after every batch, so a separator that ends any of the three connector
                // menus is dropped. The batches then follow each other without a separator unless
                // the next batch starts with one.
                var lastItem = contextMenu.Items[contextMenu.Items.Count - 1] as Separator;
                if (lastItem != null)
                {
                    contextMenu.Items.Remove(lastItem);
                }
            }
        }

        /// <summary>
        /// Fills the single settings context menu from three connector menus, in this order. Each
        /// call passes the window handle, which WindowInteropHelper reports as zero until the
        /// window's native source exists, so this is called from MainWindow_Loaded.
        /// </summary>
        private void CreateAshInetContextMenus()
        {

            this.AddContextMenu(this.AshInetSettingsContextMenu, AshInetConnector.GetAshInetMyPelmerelMenu(new WindowInteropHelper(this).Handle));
            this.AddContextMenu(this.AshInetSettingsContextMenu, AshInetConnector.GetAshInetSettingsMenu(new WindowInteropHelper(this).Handle));
            this.AddContextMenu(this.AshInetSettingsContextMenu, AshInetConnector.GetAshInetHelpMenu(new WindowInteropHelper(this).Handle));
        }

        public bool Debug
        {
            get { return Properties.Settings.Default.Debug; }
        }

        #endregion

        #region clipboard

        private void DeleteCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.MediaItemFilesListBox.SelectedItems.Count > 0;
        }

        private void DeleteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ClearSelectedFiles();
        }


        private void PasteCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ClipboardTools.ClipboardContainsImage();
        }

        /// <summary>
        /// Reads the clipboard image as bytes, hands it to the details panel as the new cover, and
        /// then logs the feature.
        /// </summary>
        private void PasteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.DetailsPanel.UsePictureFromBytes(ClipboardTools.PictureFromClipboard().ToArray());
            AshInetConnector.LogFeature(AshInetMTBFeature.Use_Cover_FromClipboard);
        }


        #endregion

        #region .ctros

        /// <summary>
        /// Removes the items and keeps the selection at the same index. If that index is now past
        /// the end, the last item is selected. If the list is empty, or nothing was selected,
        /// nothing is selected. Example: 5 items, index 4 selected, one removed: 4 remain and index
        /// 3 is selected.
        /// </summary>
        private void ClearSpecificItems(IEnumerable<IMediaItem> specificItems)
        {
            // The index is read before removal, because removing items changes the list box's
            // selection.
            var currentIndex = this.MediaItemFilesListBox.SelectedIndex;

            foreach (var item in specificItems)
            {
                this.MainWindowVM.MediaItems.Remove(item);
            }

            ListBoxItem lbItem;
            if (currentIndex >= 0 && this.MediaItemFilesListBox.Items.Count - 1 >= currentIndex)
            {
                // ContainerFromItem returns null when no container has been generated for that
                // item, for example when it is virtualized away. In that case nothing is focused
                // or selected.
                lbItem = (ListBoxItem)this.MediaItemFilesListBox.ItemContainerGenerator.ContainerFromItem(this.MediaItemFilesListBox.Items[currentIndex]);
            }
            else if (currentIndex >= 0 && this.MediaItemFilesListBox.Items.Count > 0)
            {
                lbItem = (ListBoxItem)this.MediaItemFilesListBox.ItemContainerGenerator.ContainerFromItem(this.MediaItemFilesListBox.Items[this.MediaItemFilesListBox.Items.Count - 1]);
            }
            else
            {
                lbItem = null;
            }

            if (lbItem != null)
            {
                lbItem.Focus();
                lbItem.IsSelected = true;
                this.MediaItemFilesListBox.ScrollIntoView(lbItem);
            }
        }

        /// <summary>
        /// The selection is copied with ToList first, because removing items from the collection
        /// changes SelectedItems while it is being enumerated.
        /// </summary>
        private void ClearSelectedFiles()
        {
            this.ClearSpecificItems(MediaItemFilesListBox.SelectedItems.Cast<IMediaItem>().ToList());

            AshInetConnector.LogFeature(AshInetMTBFeature.ClearList_Selected);
        }

        /// <summary>
        /// Set by MainWindowClosing. ShowDialogsAfterShow checks it so the start-up dialog does not
        /// open over a closing window.
        /// </summary>
        private bool IsShuttingDown { get; set; }

        /// <summary>
        /// Each radio button's Tag is the property path to sort by, and "None" clears sorting.
        /// Example: Tag "_TagCurrent.Artist" adds an ascending SortDescription on that path and
        /// logs Sort_ByArtist. Only one sort description is active at a time, because the list is
        /// cleared first.
        /// </summary>
        private void SortRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while the XAML is still loading, before MediaItemFilesListBox is
            // assigned. In that case the handler does nothing.
            if (this.MediaItemFilesListBox != null)
            {
                this.MediaItemFilesListBox.Items.SortDescriptions.Clear();
                var rb = sender as RadioButton;
                if (rb != null)
                {
                    if (string.Compare(rb.Tag.ToString(), "None", StringComparison.InvariantCultureIgnoreCase) != 0)
                    {
                        this.MediaItemFilesListBox.Items.SortDescriptions.Add(new SortDescription(rb.Tag.ToString(), ListSortDirection.Ascending));
                    }

                    if (rb.Tag.ToString() == "None")
                    {
                        AshInetConnector.LogFeature(AshInetMTBFeature.Sort_ByNothing);
                    }
                    if (rb.Tag.ToString() == "FileName")
                    {
                        AshInetConnector.LogFeature(AshInetMTBFeature.Sort_ByFileName);
                    }
                    if (rb.Tag.ToString() == "_PictureCurrent.HasPicture")
                    {
                        AshInetConnector.LogFeature(AshInetMTBFeature.Sort_ByPictureAvailable);
                    }
                    if (rb.Tag.ToString() == "_TagCurrent.Title")
                    {
                        AshInetConnector.LogFeature(AshInetMTBFeature.Sort_ByTitle);
                    }
                    if (rb.Tag.ToString() == "_TagCurrent.Artist")
                    {
                        AshInetConnector.LogFeature(AshInetMTBFeature.Sort_ByArtist);
                    }
                    if (rb.Tag.ToString() == "_TagCurrent.Album")
                    {
                        AshInetConnector.LogFeature(AshInetMTBFeature.Sort_ByAlbum);
                    }
                    if (rb.Tag.ToString() == "_TagCurrent.Year")
                    {
                        AshInetConnector.LogFeature(AshInetMTBFeature.Sort_ByYear);
                    }
                    if (rb.Tag.ToString() == "_TagCurrent.Genre")
                    {
                        AshInetConnector.LogFeature(AshInetMTBFeature.Sort_ByGenre);
                    }
                }
            }
        }

        /// <summary>
        /// Returns at once for null or empty input. Otherwise it asks whether to search covers for
        /// the number of added songs. When ShowDialog returns true, it starts the search for
        /// exactly those songs.
        /// </summary>
        public void ShowDownloadProposalsMessageBox(IEnumerable<IMediaItem> addedMediaItems)
        {
            if (addedMediaItems == null || addedMediaItems.Any() == false)
            {
                return;
            }

            var titleText = Lang._("MP3CF.MainWindow.SearchProposalsAfterAddTitle", "Find covers");
            var messageText = string.Format(Lang._("MP3CF.MainWindow.SearchProposalsAfterAddMessage", "Would you like to find covers for your {0} added songs now?"),
                addedMediaItems.Count());

            var messageBoxPanel = new MessageBoxPanel(this, new MessageBoxDialogOptions
            {
                DialogType = MessageBoxDialogType.Question,
                IsYesButtonVisible = true,
                IsNoButtonVisible = true,
                Title = titleText,
                Message = messageText
            });
            messageBoxPanel.ShowHideCheckBoxVisible = true;
            // The hide checkbox is bound two-way to HideDownloadProposalsNowDialog, so ticking it
            // updates the setting the drop handler checks before calling this method.
            messageBoxPanel.DoNotShowThisDialogAgainCheckBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("HideDownloadProposalsNowDialog") { Source = Properties.Settings.Default, Mode = BindingMode.TwoWay });
            if (messageBoxPanel.ShowDialog())
            {
                this.DownloadMediaItemProposals(addedMediaItems);
                AshInetConnector.LogFeature(AshInetMTBFeature.DownloadProposals_Selected);
            }
        }

        #endregion

        #region event handlers

        private void AddMediaFilesButtonClick(object sender, RoutedEventArgs e)
        {
            var addMediaItemsPanel = new AddMediaItemsPanel(this, this.MainWindowVM);
            addMediaItemsPanel.ShowDialog();
        }

        /// <summary>
        /// Empties the list, clears the filter and the current selection, then scrolls both list
        /// boxes. With no selection, ScrollToSelectedItem goes to the first item if there is one.
        /// </summary>
        public void ClearMediaItemsList()
        {
            if (this.MainWindowVM != null)
            {
                this.MainWindowVM.MediaItems.Clear();
                this.MainWindowVM.MediaItemsFilter = String.Empty;
                this.MainWindowVM.CurrentSelectedMediaItem = null;
                this.ScrollToSelectedItem(this.MediaItemFilesListBox);
                this.ScrollToSelectedItem(this.ProposalsListBox);
                AshInetConnector.LogFeature(AshInetMTBFeature.ClearList_All);
            }
        }

        public void ClearAllWithCoverMediaItemsList()
        {
            if (this.MainWindowVM != null)
            {
                // Only songs whose original picture exists and holds an image are removed. Songs
                // with a null _PictureOriginal stay in the list.
                var withCoverMediaItems = this.MainWindowVM.MediaItems.Where(mediaItem => mediaItem._PictureOriginal != null && mediaItem._PictureOriginal.HasPicture).ToList();
                this.ClearSpecificItems(withCoverMediaItems);

                AshInetConnector.LogFeature(AshInetMTBFeature.ClearList_WithCover);
            }
        }

        /// <summary>
        /// Checks the server status unless the worker is in developer state, may show the trial
        /// box, and runs the search. The search runs inside a BusyPanel with taskbar progress, or
        /// directly when DisableProgressDialog is set. It then selects the first searched song.
        /// </summary>
        private void DownloadMediaItemProposals(IEnumerable<IMediaItem> mediaItems)
        {
            if (mediaItems != null && mediaItems.Any() == false)
            {
                return;
            }

            if (ProcessWorker.Instance(false).IsDeveloperState == false)
            {
                // A false result from ServerStatus.Check(true) stops the search before any work is
                // done.
                if (ServerStatus.Check(true) == false)
                {
                    return;
                }
            }

            int creditsForInfo; // 0 = full version, nodownload if balanced
            if (this.MainWindowVM.LicManager.CreditsForInfo != null) creditsForInfo = this.MainWindowVM.LicManager.CreditsForInfo.Value;
            else creditsForInfo = 0;
            // The trial box is informational only, and the search continues after it either way.
            // Example: a trial with CreditsForInfo 20 shows the box; a trial with null credits
            // treats them as 0 and shows nothing.
            if (AshInetConnector.VersionType() != AshInetVersionType.FullVersion && creditsForInfo > 0)
            {
                this.ShowTrialModeMessageBox();
            }

            if (!Properties.Settings.Default.DisableProgressDialog)
            {
                var busyPanel = new BusyPanel(this, this.MainWindowVM);
                this.TaskbarItemInfoControl.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                // ShowWorkAndWait runs the search with busyPanel.JobProgressOnItemDone as the
                // per-item callback. Taskbar progress is switched on before this call and reset
                // once it returns.
                busyPanel.ShowWorkAndWait(info =>
                {
                    this.MainWindowVM.DownloadMediaItemProposals(mediaItems, busyPanel.JobProgressOnItemDone);
                });
                this.TaskbarItemInfoControl.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
                busyPanel.Close(true);
            }
            else
            {
                this.MainWindowVM.DownloadMediaItemProposals(mediaItems);
            }
            // After the search, the selection is reduced to the first searched song, which is
            // scrolled into view.
            this.MediaItemFilesListBox.SelectedItems.Clear();
            var firstItem = mediaItems.FirstOrDefault();
            this.MediaItemFilesListBox.SelectedItem = firstItem;
            this.MediaItemFilesListBox.ScrollIntoView(firstItem);
            // WPF's ListBox keeps the start of Shift-click ranges in a non-public AnchorItem
            // property. Setting it by reflection to the first searched song makes the next
            // Shift-click extend from there. If the property is not found, this step is skipped.
            var anchorItemProperty = typeof(ListBox).GetProperty("AnchorItem", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (anchorItemProperty != null)
            {
                anchorItemProperty.SetValue(this.MediaItemFilesListBox, firstItem, null);
            }
        }

        private void DownloadSpecificMediaItemProposalsClick(object sender, RoutedEventArgs e)
        {
            this.DownloadMediaItemProposals(this.MediaItemFilesListBox.SelectedItems.OfType<IMediaItem>().ToList());

            AshInetConnector.LogFeature(AshInetMTBFeature.DownloadProposals_Selected);
        }

        private void DownloadMediaProposalsButtonClick(object sender, RoutedEventArgs e)
        {
            // Uses the list's default collection view, so the songs come in the order and with the
            // filtering of that view rather than straight from MediaItems.
            this.DownloadMediaItemProposals(System.Windows.Data.CollectionViewSource.GetDefaultView(this.MainWindowVM.MediaItems).Cast<IMediaItem>().ToList());

            AshInetConnector.LogFeature(AshInetMTBFeature.DownloadProposals_All);
        }




        /// <summary>
        /// Moves on only when a next song exists. The player is stopped first, and PlayOrPause is
        /// then called for the new selection. The feature is logged even when there is no next
        /// song.
        /// </summary>
        private void SimpleMediaPlayerControl_OnNext()
        {
            if (this.MediaItemFilesListBox.Items.Count > this.MediaItemFilesListBox.SelectedIndex + 1)
            {
                this.SimpleMediaPlayer.Stop();
                this.MediaItemFilesListBox.SelectedIndex++;
                this.SimpleMediaPlayer.PlayOrPause();
            }
            AshInetConnector.LogFeature(AshInetMTBFeature.PreviewPlayer_Next);
        }

        /// <summary>
        /// Mirrors SimpleMediaPlayerControl_OnNext: at index 0 the selection stays put, but the
        /// feature is still logged.
        /// </summary>
        private void SimpleMediaPlayerControl_OnPrevious()
        {
            if (this.MediaItemFilesListBox.SelectedIndex > 0)
            {
                this.SimpleMediaPlayer.Stop();
                this.MediaItemFilesListBox.SelectedIndex--;
                this.SimpleMediaPlayer.PlayOrPause();
            }
            AshInetConnector.LogFeature(AshInetMTBFeature.PreviewPlayer_Previous);
        }

        private void MediaItemFilesListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.MediaItemFilesListBox.SelectedItem != null)
            {
                this.SimpleMediaPlayer.Stop();
                this.SimpleMediaPlayer.PlayOrPause();
                AshInetConnector.LogFeature(AshInetMTBFeature.PreviewPlayer_Play);
            }
        }

        private void MediaItemFilesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items that are not IMediaItem become null entries through the as-cast. The list goes
            // to the view model, and the proposals list is then scrolled to its selection, or to
            // the top.
            var selection = MediaItemFilesListBox.SelectedItems.Cast<object>().Select(item => item as IMediaItem).ToList();

            this.MainWindowVM.CurrentSelectedMediaItems = selection;
            this.ScrollToSelectedItem(this.ProposalsListBox);

        }

        /// <summary>
        /// A missing CreditsForInfo is shown as 50, and a MaxCoverPerRun of zero or less as 10.
        /// Example: CreditsForInfo null and MaxCoverPerRun 0 give a text naming 50 covers and the
        /// first 10 selected songs. The contact button leaves the box open; buy opens the page and
        /// closes it.
        /// </summary>
        private void ShowTrialModeMessageBox()
        {
            var creditsAvailable = ALDATO.Licensing.LicenseManager.Instance.CreditsForInfo ?? 50;
            var maxProposals = ALDATO.Licensing.LicenseManager.MaxCoverPerRun; if (maxProposals <= 0) maxProposals = 10;

            var titleText = Lang._("MP3CF.MainWindow.TrialModeTitle", "Trial mode");
            var messageText = string.Format(Lang._("MP3CF.MainWindow.TrialModeMessage", "You are using Pelmerel MP3 Cover Finder in free trial mode.\r\n\r\nIn trial mode, you may only download and apply a maximum of {0} covers including song tag information to your music collection.\r\n\r\nEach search will only show optimized cover and tag information for the first {1} selected songs in your selection.\r\n\r\nTo enjoy the full and unrestricted functionality of Pelmerel MP3 Cover Finder for one year, click \"Buy Now\" below.\r\n\r\nDo you have questions, suggestions or requests for Pelmerel MP3 Cover Finder? No problem, we are always happy to help! Select \"Contact team\" to contact our support team.\r\n\r\nHave fun using Pelmerel MP3 Cover Finder!"), creditsAvailable, maxProposals);
            var _contactTeam = Lang._("MP3CF.MainWindow.TrialModeContactSupport", "Contact team");
            var _buynow = Lang._("MP3CF.MainWindow.TrialModeBuyNow", "Buy now");

            var messageBoxDialog = new MessageBoxDialogOptions
            {
                DialogType = MessageBoxDialogType.Information,
                IsOkButtonVisible = true,
                Title = titleText,
                Message = messageText
            };

            messageBoxDialog.CustomMessageBoxButtons.Add(new CustomMessageBoxButton
            {
                ButtonAction = (_args, panel) =>
                {
                    AshInetConnector.SendProblemReport(TraceListenerSIFile.GetLogFilesFromTraceInstance(), ((App)Application.Current).GetUserDebugInfo());
                },
                IsVisible = true,
                Text = _contactTeam
            });
            messageBoxDialog.CustomMessageBoxButtons.Add(new CustomMessageBoxButton
            {
                IsSpecialColoredButton = true,
                ButtonAction = (_args, panel) =>
                {
                    AshInetConnector.OpenWebTargetInBrowser("buynow", "x-regkey=" + LicenseManager.RegKey + "&x-pos=button_buynow_trial");
                    panel.Close(true);
                },
                IsVisible = true,
                Text = _buynow
            });

            var messageBoxPanel = new MessageBoxPanel(this, messageBoxDialog);

            messageBoxPanel.ShowDialog();
        }

        private void ShowServerMaintenanceDialog(ServerStatusConfig serverStatusConfig)
        {
            var serverMaintenancePanel = new ServerMaintenancePanel(this, serverStatusConfig);
            serverMaintenancePanel.ShowDialog();
        }
        

        /// <summary>
        /// The argument /select, followed by the quoted path makes Explorer open the containing
        /// folder with the file highlighted.
        /// </summary>
        private void MediaItemListItemControl_OnFileNameTextBlockClick(object sender, MediaItemListItemControlEventArgs e)
        {
            var mediaItem = e.MediaItem;
            if (mediaItem != null)
            {
                string filePath = String.Format("/select, \"{0}\"", mediaItem.MediaFile.FilePath);
                System.Diagnostics.Process.Start("explorer.exe", filePath);
                AshInetConnector.LogFeature(AshInetMTBFeature.Open_MediaItemFilePath);
            }
        }

        /// <summary>
        /// True if the rectangle overlaps the working area of at least one screen reported by
        /// WinForms Screen.AllScreens.
        /// </summary>
        private bool IsVisibleOnAnyScreen(System.Drawing.Rectangle rect)
        {
            return System.Windows.Forms.Screen.AllScreens.Any((screen) => screen.WorkingArea.IntersectsWith(rect));
        }

        /// <summary>
        /// Each section has its own try block, so a failing value only skips that section and is
        /// logged.
        /// </summary>
        private void LoadSettings()
        {
            Log<MainWindow>.LogInfo("Loading Settings start.");

            #region Size/Position

            Log<MainWindow>.LogInfo("Checking IsWindowVisibleOnAnyScreen");

            try
            {
                // The stored bounds are shrunk by 10 in width and height. Example: Left 100, Top
                // 50, Width 800 and Height 600 give (100, 50, 790, 590). If that rectangle
                // overlaps no working area, the stored geometry is ignored and the XAML size and
                // position remain.
                var windowRect = new System.Drawing.Rectangle(Convert.ToInt32(Properties.Settings.Default.Left), Convert.ToInt32(Properties.Settings.Default.Top), Convert.ToInt32(Properties.Settings.Default.Width) - 10, Convert.ToInt32(Properties.Settings.Default.Height) - 10);
                var isVisibleOnAnyScreen = this.IsVisibleOnAnyScreen(windowRect);

                if (isVisibleOnAnyScreen)
                {
                    this.Height = isVisibleOnAnyScreen ? Properties.Settings.Default.Height : Properties.Settings.Default.InitHeight;
                    this.Width = isVisibleOnAnyScreen ? Properties.Settings.Default.Width : Properties.Settings.Default.InitWidth;
                    // A window that was saved as minimized opens as Normal.
                    this.WindowState = Properties.Settings.Default.WindowState == WindowState.Minimized ? WindowState.Normal : Properties.Settings.Default.WindowState;
                    this.Left = isVisibleOnAnyScreen ? Properties.Settings.Default.Left : SystemParameters.PrimaryScreenWidth / 2.0 - this.Width / 2.0;
                    this.Top = isVisibleOnAnyScreen ? Properties.Settings.Default.Top : (SystemParameters.PrimaryScreenHeight) / 2.0 - this.Height / 2.0;
                }
            }
            catch (Exception ex)
            {
                Log<MainWindow>.LogException(ex);
            }

            #endregion

            #region sortSelection

            Log<MainWindow>.LogInfo("Loading sortSelection");
            try
            {
                // Only values 0 to 6 are valid, and anything else falls back to 1, sort by
                // picture. Checking a radio button raises its Checked event, which applies the
                // sort if SortRadioButtonChecked handles it.
                var newSortSelection = Properties.Settings.Default.SortSelection >= 0 && Properties.Settings.Default.SortSelection <= 6 ? Properties.Settings.Default.SortSelection : 1;
                switch (newSortSelection)
                {
                    case 0:
                        this.RadioButtonSortByNothing.IsChecked = true;
                        break;
                    case 1:
                        this.RadioButtonSortByPicture.IsChecked = true;
                        break;
                    case 2:
                        this.RadioButtonSortByTitle.IsChecked = true;
                        break;
                    case 3:
                        this.RadioButtonSortByArtist.IsChecked = true;
                        break;
                    case 4:
                        this.RadioButtonSortByAlbum.IsChecked = true;
                        break;
                    case 5:
                        this.RadioButtonSortByDate.IsChecked = true;
                        break;
                    case 6:
                        this.RadioButtonSortByGenre.IsChecked = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                Log<MainWindow>.LogException(ex);
            }

            #endregion

            #region MediaItemFilesListView

            Log<MainWindow>.LogInfo("Loading JumpToNextToggleButton");

            try
            {
                this.JumpToNextToggleButton.IsChecked = Properties.Settings.Default.JumpToNext;
            }
            catch (Exception ex)
            {
                Log<MainWindow>.LogException(ex);
            }

            #endregion

            #region AlbumModeComboBox

            Log<MainWindow>.LogInfo("Loading AlbumModeComboBox");

            try
            {
                // Index 1 means album mode on and 0 means off. ModeComboBox_SelectionChanged maps
                // the index back to the setting the same way.
                this.AlbumModeComboBox.SelectedIndex = ALDATO.Properties.ModelSettings.Default.AlbumModeActive == true ? 1 : 0;
            }
            catch (Exception ex)
            {
                Log<MainWindow>.LogException(ex);
            }

            #endregion

            Log<MainWindow>.LogInfo("Loading Settings finished.");
        }

        /// <summary>
        /// Writes the current window geometry, the toggle state and the sort choice into the
        /// settings, then saves both settings stores. Any exception is logged rather than passed
        /// on.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                Properties.Settings.Default.Height = this.Height;
                Properties.Settings.Default.Width = this.Width;
                Properties.Settings.Default.WindowState = this.WindowState;
                Properties.Settings.Default.Left = this.Left;
                Properties.Settings.Default.Top = this.Top;
                var jumpToNextIsChecked = this.JumpToNextToggleButton.IsChecked;
                // A null IsChecked leaves the stored JumpToNext value unchanged.
                if (jumpToNextIsChecked.HasValue)
                {
                    Properties.Settings.Default.JumpToNext = jumpToNextIsChecked.Value;
                }
                // The radio buttons are tested in order, and the last one found checked wins. If
                // none is checked, 0 is stored. The indices match the switch in LoadSettings.
                int newSortSelection = 0;
                if (this.RadioButtonSortByNothing.IsChecked.HasValue)
                {
                    if (this.RadioButtonSortByNothing.IsChecked.Value)
                    {
                        newSortSelection = 0;
                    }
                }
                if (this.RadioButtonSortByPicture.IsChecked.HasValue)
                {
                    if (this.RadioButtonSortByPicture.IsChecked.Value)
                    {
                        newSortSelection = 1;
                    }
                }
                if (this.RadioButtonSortByTitle.IsChecked.HasValue)
                {
                    if (this.RadioButtonSortByTitle.IsChecked.Value)
                    {
                        newSortSelection = 2;
                    }
                }
                if (this.RadioButtonSortByArtist.IsChecked.HasValue)
                {
                    if (this.RadioButtonSortByArtist.IsChecked.Value)
                    {
                        newSortSelection = 3;
                    }
                }
                if (this.RadioButtonSortByAlbum.IsChecked.HasValue)
                {
                    if (this.RadioButtonSortByAlbum.IsChecked.Value)
                    {
                        newSortSelection = 4;
                    }
                }
                if (this.RadioButtonSortByDate.IsChecked.HasValue)
                {
                    if (this.RadioButtonSortByDate.IsChecked.Value)
                    {
                        newSortSelection = 5;
                    }
                }
                if (this.RadioButtonSortByGenre.IsChecked.HasValue)
                {
                    if (this.RadioButtonSortByGenre.IsChecked.Value)
                    {
                        newSortSelection = 6;
                    }
                }
                Properties.Settings.Default.SortSelection = newSortSelection;
                Properties.Settings.Default.Save();
                // Album mode lives in the model's settings store, which is saved here together
                // with the window's own settings.
                ALDATO.Properties.ModelSettings.Default.Save();
            }
            catch (Exception ex)
            {
                Log<MainWindow>.LogException(ex);
            }
        }

        /// <summary>
        /// Marks the window as shutting down first, so a queued ShowDialogsAfterShow no longer
        /// opens its dialog. It then saves the settings and shuts the connector down with this
        /// window's handle.
        /// </summary>
        private void MainWindowClosing(object sender, CancelEventArgs e)
        {
            this.IsShuttingDown = true;
            this.SaveSettings();
            AshInetConnector.Shutdown(new WindowInteropHelper(this).Handle);
        }



        /// <summary>
        /// Uses the filtered, sorted view of the songs. If no song has results, it offers to search
        /// covers for all of them instead. Otherwise it opens SaveMediaProposalsPanel with the
        /// whole view and a copy of the current selection.
        /// </summary>
        private void SaveMediaProposalsClick()
        {
            var mediaItems = System.Windows.Data.CollectionViewSource.GetDefaultView(this.MainWindowVM.MediaItems).Cast<IMediaItem>().ToList();
            var withProposals = mediaItems.Any(mediaItem => mediaItem.HasResults);
            if (withProposals == false)
            {
                var titleText = Lang._("MP3CF.MainWindow.NothingToOptimizeTitle", "No covers available");
                var messageText = Lang._("MP3CF.MainWindow.NothingToOptimizeMessage", "There are no covers for optimization available. Please search for covers first and optimize afterwards.\r\n\r\nWould you like to search for covers for all your songs now?");
                var messageBoxPanel = new MessageBoxPanel(this, new MessageBoxDialogOptions
                {
                    DialogType = MessageBoxDialogType.Information,
                    IsYesButtonVisible = true,
                    IsNoButtonVisible = true,
                    Title = titleText,
                    Message = messageText
                });
                if (messageBoxPanel.ShowDialog())
                {
                    this.DownloadMediaProposalsButtonClick(null, null);
                }
            }
            else
            {
                var saveMediaProposalsPanel = new SaveMediaProposalsPanel(this);
                // Passes true as the first argument, where UseSpecificProposalsClick passes false
                // to the same panel.
                saveMediaProposalsPanel.ShowDialog(true, mediaItems, new ObservableCollection<IMediaItem>(MediaItemFilesListBox.SelectedItems.OfType<IMediaItem>()));
            }

        }

        private void MediaItemControl_OnOpenErrorsButtonClick(object sender, MediaItemListItemControlEventArgs e)
        {
            var hintsPanel = new HintsPanel(this, e.MediaItem);
            hintsPanel.ShowDialog();
            AshInetConnector.LogFeature(AshInetMTBFeature.Open_MediaItemErrors);
        }

        /// <summary>
        /// Localised on every read, so the text follows the current language.
        /// </summary>
        public static string AddingItemsText
        {
            get { return Lang._("MP3CF.MainWindow.AddingItems", "Adding songs..."); }
        }


        /// <summary>
        /// Handled only when the event's Source is the list box itself and the data holds a
        /// file-drop list.
        /// </summary>
        private void MediaItemFilesListBox_Drop(object sender, DragEventArgs e)
        {
            var dropFiles = e.Data.GetData(DataFormats.FileDrop, true) as string[];
            if (sender == e.Source && dropFiles != null)
            {
                string titleText = AddingItemsText;
                // WaitPanel runs the view model's drop handling with a progress callback and
                // returns the added songs. These are offered for a cover search unless
                // HideDownloadProposalsNowDialog is set.
                var addedMediaItems = WaitPanel.ShowWorkAndWait(titleText, waitDialogInfo => this.MainWindowVM.HandleDragDropFiles(e.Data, waitDialogInfo.Progress));
                if (!Properties.Settings.Default.HideDownloadProposalsNowDialog)
                {
                    this.ShowDownloadProposalsMessageBox(addedMediaItems);
                }
            }
        }

        /// <summary>
        /// The clipboard can change while another application has focus, so the details panel's
        /// paste state is refreshed every time this window is activated.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            this.DetailsPanel.ClipboardHasImage = ClipboardTools.ClipboardContainsImage();
        }

        #region Menu

        private void OpenSettingsDialogClick(object sender, RoutedEventArgs e)
        {
            var settingsPanel = new SettingsPanel(this);
            settingsPanel.ShowDialog();

            AshInetConnector.LogFeature(AshInetMTBFeature.Open_Settings);
        }

        /// <summary>
        /// Counts only items whose DeletePrivateDatas call returns true, so the number shown can be
        /// lower than the number of selected items.
        /// </summary>
        private void DeleteMTBTagInfoClick(object sender, RoutedEventArgs e)
        {
            var count = 0;
            MediaItemFilesListBox.SelectedItems.OfType<IMediaItem>().ForEach(item =>
            {
                if (item.DeletePrivateDatas(null))
                {
                    count++;
                }
            });
            var informationText = Lang._("MP3CF.MainWindow.MediaItemPrivateDataDeleted", "{0} entries deleted!");
            MessageBox.Show(string.Format(informationText, count));
        }

        #endregion

        /// <summary>
        /// Opens the button's own context menu as a dropdown. If the button has no context menu,
        /// nothing happens.
        /// </summary>
        private void PopupButtonLeftClick(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            ContextMenu cm = button.ContextMenu;
            if (cm != null)
            {
                cm.Placement = PlacementMode.Relative;
                cm.PlacementTarget = button;
                // Relative placement with a rectangle at (0, ActualHeight) puts the menu's
                // top-left corner at the button's bottom-left corner.
                cm.PlacementRectangle = new Rect(0, button.ActualHeight, 0, 0);
                cm.IsOpen = true;
            }
        }

        /// <summary>
        /// Marking the event handled stops a right-click from opening the toolbar button's menu, so
        /// it opens only through PopupButtonLeftClick.
        /// </summary>
        private void ContextMenuOpeningToolBarButton(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Walks up the visual tree from the parent of depObj and returns the first ancestor that
        /// is a T, or null once the root is passed. depObj itself is never returned.
        /// </summary>
        public static object FindVisualParent<T>(DependencyObject depObj)
        {
            if (depObj != null)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(depObj);
                if (parent is T)
                {
                    return parent;
                }
                return FindVisualParent<T>(parent);
            }
            return null;
        }

        #region proposals

        private void MediaItemProposalListItemControl_OnProposalUsed(object sender, MediaItemProposalListItemControlEventArgs e)
        {
            // Keeps ProposalsListBox's selection on the proposal that the item control reports as
            // used.
            this.ProposalsListBox.SelectedItem = e.Result;
        }

        #endregion

        #endregion

        /// <summary>
        /// Builds the connector context menus once the window is loaded, when its handle is
        /// available.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.CreateAshInetContextMenus();
        }

        private void UseSpecificProposalsClick(object sender, RoutedEventArgs e)
        {
            var saveMediaProposalsPanel = new SaveMediaProposalsPanel(this);
            saveMediaProposalsPanel.ShowDialog(false, System.Windows.Data.CollectionViewSource.GetDefaultView(this.MainWindowVM.MediaItems).Cast<IMediaItem>().ToList(), new ObservableCollection<IMediaItem>(this.MediaItemFilesListBox.SelectedItems.OfType<IMediaItem>()));
        }

        /// <summary>
        /// Depth-first search that returns the first descendant whose runtime type is exactly T;
        /// subclasses of T do not match. The result is always a T or null, including when obj has
        /// no children.
        /// </summary>
        public static T GetChild<T>(DependencyObject obj) where T : DependencyObject
        {
            DependencyObject o = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                o = VisualTreeHelper.GetChild(obj, i);
                if (o != null && o.GetType() == typeof(T))
                {
                    break;
                }
                else if (o != null)
                {
                    o = GetChild<T>(o);
                    if (o != null && o.GetType() == typeof(T))
                    {
                        break;
                    }
                }
            }
            return o as T;
        }

        /// <summary>
        /// Scrolls to the selected item, or to the first item when nothing is selected. An empty or
        /// null list box is left alone.
        /// </summary>
        private void ScrollToSelectedItem(ListBox listbox)
        {
            if (listbox != null)
            {
                if (listbox.SelectedItem != null)
                {
                    listbox.ScrollIntoView(listbox.SelectedItem);
                }
                else
                {
                    if (listbox.Items.Count > 0)
                    {
                        listbox.ScrollIntoView(listbox.Items[0]);
                    }
                }
            }
        }

        private void DetailsPanel_GotFocus(object sender, RoutedEventArgs e)
        {
            // Brings the selected song back into view when the details panel gains focus, but only
            // for a single selection or none.
            if (this.MainWindowVM.CurrentSelectedMediaItems != null && this.MainWindowVM.CurrentSelectedMediaItems.Count <= 1)
            {
                this.ScrollToSelectedItem(this.MediaItemFilesListBox);
            }
        }

        /// <summary>
        /// With several songs selected, it asks for confirmation and then applies the clicked
        /// proposal to all of them. With one song selected, it saves the proposal to that song and,
        /// if jump-to-next is on, advances to the next song and its first proposal.
        /// </summary>
        private void MediaItemProposalListItemControl_OnProposalInfoClick(object sender, MediaItemProposalListItemControlEventArgs e)
        {
            if (this.MainWindowVM.CurrentSelectedMediaItems.Count > 1)
            {
                //Apply to all 
                var titleText = Lang._("MP3CF.MainWindow.SaveProposalMultipleHeader", "Security notification");
                var messageText = Lang._("MP3CF.MainWindow.SaveProposalMultipleMessage", "The selected proposal will now be applied to {0} items...");
                var messageBox = new MessageBoxPanel(this, new MessageBoxDialogOptions
                {
                    DialogType = MessageBoxDialogType.Information,
                    IsCancelButtonVisible = true,
                    IsOkButtonVisible = true,
                    Title = titleText,
                    Message = string.Format(messageText, this.MainWindowVM.CurrentSelectedMediaItems.Count)
                });
                if (messageBox.ShowDialog())
                {
                    // The saves run on a background task. UseTitle and UseTrackNum are cleared on
                    // the shared tag proposal object itself before it is saved to every selected
                    // song.
                    Task.Factory.StartNew(() =>
                    {
                        e.Result._TagProposal.UseTitle = false;
                        e.Result._TagProposal.UseTrackNum = false;
                        foreach (var mediaItem in this.MainWindowVM.CurrentSelectedMediaItems)
                        {
                            mediaItem.SaveProposals(new List<IDataIntfBase>
                            {
                                e.Result._PictureProposal,
                                e.Result._TagProposal
                            });
                        }
                    }).ContinueCollectError();

                }
                return;
            }
            else
            {
                this.MainWindowVM.CurrentSelectedMediaItem.SaveProposals(new List<IDataIntfBase>
                                                 {
                                                     e.Result._PictureProposal,
                                                     e.Result._TagProposal
                                                 });
                if (this.JumpToNextToggleButton.IsChecked == true)
                {
                    var currentIndex = this.MediaItemFilesListBox.SelectedIndex;
                    // Advances only when a next song exists. Example: with 10 songs and index 9
                    // selected, the selection stays, but the proposals list still gets its first
                    // entry selected.
                    if (this.MediaItemFilesListBox.Items.Count - 1 >= currentIndex + 1)
                    {
                        this.MediaItemFilesListBox.SelectedItem = this.MediaItemFilesListBox.Items[currentIndex + 1];
                        this.ScrollToSelectedItem(this.MediaItemFilesListBox);
                    }

                    if (this.ProposalsListBox.Items.Count > 0)
                    {
                        this.ProposalsListBox.SelectedItem = this.ProposalsListBox.Items[0];
                        this.ScrollToSelectedItem(this.ProposalsListBox);
                    }
                }
            }
        }

        /// <summary>
        /// Its menu item is one of the four debug items collapsed in OnLoaded.
        /// </summary>
        private void MnuCreateScoringSettingsXML_OnClick(object sender, RoutedEventArgs e)
        {
            ALDATO.Worker.WrkScorer.WriteScorerSettings();
        }

        private void MnuWriteSampleServerConfig_OnClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.MessageBox.Show(string.Format("Sample File has been saved to {0}\r\nPlease Check version prior upload to server.", ServerStatus.WriteSampleFile(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal))));
        }

        /// <summary>
        /// Logs an inner exception, then throws an outer one that wraps it. Its menu item is
        /// collapsed in OnLoaded.
        /// </summary>
        private void MnuTestException_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                throw new Exception("Inner Test Exception");
            }
            catch (Exception ex)
            {
                Log<MainWindow>.LogException(ex);
                throw new Exception("Outer Test Exception", ex);
            }

        }

        private void MnuCollectGarbage_OnClick(object sender, RoutedEventArgs e)
        {
            GC.Collect(GC.MaxGeneration);
        }

        private void ClearFilterClicked(object sender, RoutedEventArgs e)
        {
            if (this.MainWindowVM != null)
            {
                this.MainWindowVM.MediaItemsFilter = string.Empty;
                this.ScrollToSelectedItem(this.MediaItemFilesListBox);
            }
        }

        /// <summary>
        /// Index 1 means album mode on; any other index, including -1, means off. The setting is
        /// written only when it actually changes.
        /// </summary>
        private void ModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var currentSelection = this.AlbumModeComboBox.SelectedIndex == 1;
            if (currentSelection != ALDATO.Properties.ModelSettings.Default.AlbumModeActive)
            {
                ALDATO.Properties.ModelSettings.Default.AlbumModeActive = currentSelection;
            }
        }

        private void AboutMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            var aboutPanel = new AboutPanel(this);
            aboutPanel.ShowDialog();
        }

        private void FilterTextBox_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            this.ScrollToSelectedItem(this.MediaItemFilesListBox);
        }

        private void SendProblemReportMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            AshInetConnector.SendProblemReport(TraceListenerSIFile.GetLogFilesFromTraceInstance(), ((App)Application.Current).GetUserDebugInfo());
        }

        /// <summary>
        /// The clear, search, optimise and search-selected commands are all enabled only while the
        /// list box holds at least one item, and are disabled while the list box does not exist
        /// yet.
        /// </summary>
        private void ClearCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (this.MediaItemFilesListBox != null)
            {
                e.CanExecute = this.MediaItemFilesListBox.Items.Count > 0;
            }
        }

        private void ClearCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the clear button's dropdown menu as if the button itself had been clicked.
            this.PopupButtonLeftClick(this.ClearListToolBarButton, e);
        }

        private void SearchCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (this.MediaItemFilesListBox != null)
            {
                e.CanExecute = this.MediaItemFilesListBox.Items.Count > 0;
            }
        }

        private void SearchCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            this.PopupButtonLeftClick(this.SearchProposalsToolBarButton, e);
        }

        private void OptimizeCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {

            e.CanExecute = false;
            if (this.MediaItemFilesListBox != null)
            {
                e.CanExecute = this.MediaItemFilesListBox.Items.Count > 0;
            }
        }

        private void OptimizeCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            this.SaveMediaProposalsClick();
        }

        private void SearchSelectedCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (this.MediaItemFilesListBox != null)
            {
                e.CanExecute = this.MediaItemFilesListBox.Items.Count > 0;
            }
        }

        private void SearchSelectedCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            this.DownloadSpecificMediaItemProposalsClick(sender, e);
        }

        /// <summary>
        /// Runs the InetBuy step only after the buy page was opened successfully. When that step
        /// returns Ok, it reloads the registration key and updates the trial flag.
        /// </summary>
        private void BuyNowButtonClick(object sender, RoutedEventArgs e)
        {
            if (AshInetConnector.OpenWebTargetInBrowser("buynow", "x-regkey=" + LicenseManager.RegKey + "&x-pos=button_buynow_main"))
            {
                var result = AshInetConnector.Execute(new WindowInteropHelper(this).Handle, AshInetMenuID.InetBuy);
                if (result == AshInetResult.Ok)
                {
                    LicenseManager.RegKey = AshInetConnector.GetRegistrationKey();
#pragma warning disable 1744
                    this.MainWindowVM.UpdateIsTrialVersion();
#pragma warning restore 1744                    
                }
            }
        }

        private void OpenHelp_OnClick(object sender, RoutedEventArgs e)
        {
            HelpProvider.OpenHelp("main");
        }

        private void ClearListClick(object sender, RoutedEventArgs e)
        {
            this.ClearMediaItemsList();
        }

        private void ClearSelectedInListClick(object sender, RoutedEventArgs e)
        {
            this.ClearSelectedFiles();
        }

        private void ClearWithCoverInListClick(object sender, RoutedEventArgs e)
        {
            this.ClearAllWithCoverMediaItemsList();
        }

        private void SimpleMediaPlayer_OnNotInstalled()
        {
            var titleText = Lang._("MP3CF.MainWindow.MediaPlayerNotInstalledTitle", "Windows Media Player not found");
            // Shown when the preview player reports that Windows Media Player is missing. It
            // offers only OK.
            var messageText = Lang._("MP3CF.MainWindow.MediaPlayerNotInstalledMessage", "We could not identify an installation of Windows Media Player. Please install Windows Media Player 9 or above to enjoy the full music playback functionality of Pelmerel MP3 Cover Finder.");
            var messageBoxPanel = new MessageBoxPanel(this, new MessageBoxDialogOptions
                                                                {
                                                                    DialogType = MessageBoxDialogType.Error,
                                                                    IsOkButtonVisible = true,
                                                                    Title = titleText,
                                                                    Message = messageText
                                                                });
            messageBoxPanel.ShowDialog();
        }

        private void DownloadMediaItemProposalsForSongsWithoutCover(object sender, RoutedEventArgs e)
        {
            // Only songs with a non-null original picture that holds no image are selected. Where
            // is lazy, so the filter runs again for Any and for the search.
            var mediaItemsWithoutCover = System.Windows.Data.CollectionViewSource.GetDefaultView(this.MainWindowVM.MediaItems).Cast<IMediaItem>().ToList().Where(item => item._PictureOriginal != null && !item._PictureOriginal.HasPicture);
            if (mediaItemsWithoutCover.Any())
            {
                this.DownloadMediaItemProposals(mediaItemsWithoutCover);
                AshInetConnector.LogFeature(AshInetMTBFeature.DownloadProposals_WithoutCover);
            }
            else
            {
                var titleText = Lang._("MP3CF.MainWindow.NoSongsWithoutCoverTitle", "Information");
                var messageText = Lang._("MP3CF.MainWindow.NoSongsWithoutCoverMessage", "No songs without cover found.");
                var messageBoxPanel = new MessageBoxPanel(this, new MessageBoxDialogOptions
                    {
                        DialogType = MessageBoxDialogType.Information,
                        IsOkButtonVisible = true,
                        Title = titleText,
                        Message = messageText
                    });
                messageBoxPanel.ShowDialog();
            }
        }

        /// <summary>
        /// touchDown is set while a touch or stylus contact is down. wasTouch records at lift-off
        /// that the contact came from touch or stylus, so the next mouse press can be recognised as
        /// part of it.
        /// </summary>
        private bool touchDown = false;
        private bool wasTouch = false;

        private void MediaItemFilesListBox_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            this.touchDown = true;
            // Multiple mode lets each tap toggle a song's selection without a modifier key.
            this.MediaItemFilesListBox.SelectionMode = SelectionMode.Multiple;
        }

        /// <summary>
        /// A mouse press after a touch or stylus lift keeps Multiple mode and only clears wasTouch.
        /// Any other mouse press switches back to Extended mode, with the usual Ctrl and Shift
        /// selection.
        /// </summary>
        private void MediaItemFilesListBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.wasTouch)
            {
                this.MediaItemFilesListBox.SelectionMode = SelectionMode.Extended;
            }
            else
            {
                this.wasTouch = false;
            }
        }

        private void MediaItemFilesListBox_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            this.wasTouch = this.touchDown;
            this.touchDown = false;
        }

        private void MediaItemFilesListBox_PreviewStylusDown(object sender, StylusDownEventArgs e)
        {
            this.touchDown = true;
            this.MediaItemFilesListBox.SelectionMode = SelectionMode.Multiple;
        }

        private void MediaItemFilesListBox_PreviewStylusUp(object sender, StylusEventArgs e)
        {
            // Unlike PreviewTouchUp, this leaves touchDown set.
            this.wasTouch = this.touchDown;
        }

        /// <summary>
        /// The rename and lyrics commands are always enabled, even when the list is empty.
        /// </summary>
        private void RenameFilesCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void RenameFilesClick()
        {
            // Both panels receive the songs from the default collection view, with its filtering
            // and order.
            var mediaItems = System.Windows.Data.CollectionViewSource.GetDefaultView(this.MainWindowVM.MediaItems).Cast<IMediaItem>().ToList();
            var renameFilesPanel = new RenameFilesPanel(this);
            renameFilesPanel.ShowDialog(mediaItems);
        }

        private void RenameFilesCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            this.RenameFilesClick();
        }

        private void SearchLyricsCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void SearchLyricsClick()
        {
            var mediaItems = System.Windows.Data.CollectionViewSource.GetDefaultView(this.MainWindowVM.MediaItems).Cast<IMediaItem>().ToList();
            var searchLyricsPanel = new SearchLyricsPanel(this);
            searchLyricsPanel.ShowDialog(mediaItems);
        }

        private void SearchLyricsCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            this.SearchLyricsClick();
        }

        /// <summary>
        /// Counts every selected item, whether or not its tag data changed.
        /// </summary>
        private void DeleteAllTagInformationClick(object sender, RoutedEventArgs e)
        {
            var count = 0;
            MediaItemFilesListBox.SelectedItems.OfType<IMediaItem>().ForEach(item =>
            {
                item.DeleteAllTagInformation();
                count++;
            });
            var informationText = Lang._("MP3CF.MainWindow.MediaItemAllTagInformationDeleted", "Taginformation for {0} entries deleted!");
            MessageBox.Show(string.Format(informationText, count));
        }
    }
}
