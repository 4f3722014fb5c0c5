/*
 * Builds the settings dialog where the user changes language and colour theme, checks credit
 * status, clears or reorganizes the cache, measures connection speed and brings back hidden
 * prompts. The constructor records the current language and theme and subscribes to language
 * changes. Double-clicking a language or theme applies it at once. Save writes language and theme
 * to Settings (and to the registry for the language), then persists both settings stores. Cancel
 * restores the language and theme recorded at the start. Both buttons unsubscribe from the
 * language event before closing. Labels and credit figures reach the XAML through
 * INotifyPropertyChanged, with DataContext set to the panel itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Ash_Lang2;
using Ash_Lang2.Interop;
using LangID2.Interop;
using Logging;
using Microsoft.Win32;
using ALDATO.EcoSystem;
using ALDATO.Licensing;
using ALDATO.Properties;
using MTBGUI.Panels.MessageBoxPanel;
using MTBGUI.Properties;
using System.Media;
using ixrolia.AshInet;

namespace MTBGUI.Panels.SettingsPanel
{
    /// <summary>
    /// Interaction logic for SettingsPanel.xaml
    /// </summary>
    public partial class SettingsPanel : BasePanel, INotifyPropertyChanged
    {
        /// <summary>
        /// Recorded once in the constructor so that Cancel can undo the live previews of language
        /// and theme.
        /// </summary>
        private readonly LanguageID OldLanguage;
        private readonly ColorTheme OldColorTheme;

        private void NotifyPropertyChanged(string info)
        {
            // Copies the handler to a local so that a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public SettingsPanel(MainWindow owner)
            : base(owner)
        {
            // DataContext is set before InitializeComponent, so the bindings created while the
            // XAML loads resolve against this panel straight away.
            DataContext = this;

            

            InitializeComponent();

            OldLanguage = AshLangManager.CurrentLanguage;
            AshLangManager.LanguageChanged += AshLangManager_LanguageChanged;

            // Looks up the stored theme id without regard to case; if no id matches, it falls back
            // to the first theme, and to null when there are no themes.
            OldColorTheme = ColorThemes.Themes.FirstOrDefault(x => string.Compare(x.Id, Settings.Default.ColorTheme, StringComparison.InvariantCultureIgnoreCase) == 0) ?? ColorThemes.Themes.FirstOrDefault();
            CurrentColorTheme = OldColorTheme;
            pnlCacheSettings.Visibility = System.Windows.Visibility.Collapsed;
            CreditsInfoGroupBox.Visibility = System.Windows.Visibility.Collapsed;
            // Starts the credit lookup in the background so that the dialog opens without waiting
            // for it.
            UpdateCredistsStatus();
        }

        /// <summary>
        /// The three caption properties call Lang._ on every read, so raising their names makes the
        /// bound labels fetch the text again in the new language.
        /// </summary>
        private void AshLangManager_LanguageChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged("HideAddSongsDialogAfterStart");
            NotifyPropertyChanged("HideDownloadProposalsNowDialog");
            NotifyPropertyChanged("HideOptimizeSecurityQueryDialog");
        }

        /// <summary>
        /// Caption strings for checkboxes: they share their names with Settings booleans but return
        /// only translated text.
        /// </summary>
        public string HideAddSongsDialogAfterStart
        {
            get { return Lang._("MP3CF.SaveMediaProposalsPanel.HideAddSongsDialogAfterStart", "Hide \"Add songs\" dialog after start"); }
        }

        public string HideDownloadProposalsNowDialog
        {
            get { return Lang._("MP3CF.SaveMediaProposalsPanel.HideDownloadProposalsNowDialog", "Hide \"Find covers\" dialog after adding songs"); }
        }

        public string HideOptimizeSecurityQueryDialog
        {
            get { return Lang._("MP3CF.SaveMediaProposalsPanel.HideOptimizeSecurityQueryDialog", "Hide \"Optimize now\" security query before optimization"); }
        }

        private void UpdateCredistsStatus()
        {
            // Runs on a thread-pool task, so the dialog's thread is not blocked by the licensing
            // call.
            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        int cnt;
                        DateTime validDate;

                        ALDATO.Licensing.LicenseManager.CreditsInfo(out cnt, out validDate);
                        CreditsStatusKey = ALDATO.Licensing.LicenseManager.CombinedKey;
                        CreditsStatusCount = cnt;
                        CreditsStatusValidDate = validDate.ToShortDateString();
                    }
                    catch (Exception ex)
                    {
                        // After a failure the credit properties keep whatever they held before;
                        // the notifications below are still raised either way.
                        Log<MainWindow>.LogException(ex);
                    }

                    NotifyPropertyChanged("CreditsStatusKey");
                    NotifyPropertyChanged("CreditsStatusCount");
                    NotifyPropertyChanged("CreditsStatusValidDate");
                }).ContinueCollectError();
        }

        public MainWindow Owner
        {
            get { return _owner; }
        }

        public ModelSettings ModelSettings
        {
            get { return ModelSettings.Default; }
        }

        /// <summary>
        /// Yields null instead of throwing when the worker instance cannot be obtained, so bindings
        /// on it see a null value.
        /// </summary>
        public ProcessWorker ProcessWorkerInstance
        {
            get
            {
                try
                {
                    return ProcessWorker.Instance(false);
                }
                catch
                {
                    return null;
                }
            }
        }

        public string CreditsStatusKey { get; private set; }

        /// <summary>
        /// Nullable so that it stays null until the background lookup sets a count.
        /// </summary>
        public int? CreditsStatusCount { get; private set; }

        public string CreditsStatusValidDate { get; private set; }

        #region Colors

        public IEnumerable<ColorTheme> AvailableColorThemes
        {
            get { return ColorThemes.Themes; }
        }

        public ColorTheme CurrentColorTheme { get; set; }


        #endregion

        #region Languages

        /// <summary>
        /// Saves first, then unsubscribes so the closed panel no longer receives language events,
        /// then closes with a true result.
        /// </summary>
        private void SaveSettingsButtonClick(object sender, RoutedEventArgs e)
        {
            // Save changed settings

            SaveSettings();

            AshLangManager.LanguageChanged -= AshLangManager_LanguageChanged;
            Close(true);
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            // Restore old settings

            CurrentColorTheme = OldColorTheme;
            // Animates the main colour back to the theme recorded at start, undoing any preview
            // from a double-click.
            SetMainColor(CurrentColorTheme.MainColorBrush);

            // The language handler is removed only after this restore, so any change event raised
            // by the restore still reaches this panel's labels.
            AshLangManager.CurrentLanguage = OldLanguage;

            AshLangManager.LanguageChanged -= AshLangManager_LanguageChanged;
            Close(false);
        }

        private void ClearCacheButton_Click(object sender, RoutedEventArgs e)
        {
            if (ProcessWorkerInstance.Cache != null)
            {
                ProcessWorkerInstance.Cache.Clear();
                // Raises a change on the worker property so that bindings which read cache details
                // through it are evaluated again.
                NotifyPropertyChanged("ProcessWorkerInstance");

                var msgBox = new MessageBoxPanel.MessageBoxPanel(_owner,
                    new MessageBoxDialogOptions
                        {
                            DialogType = MessageBoxDialogType.Information,
                            IsCancelButtonVisible = false, IsOkButtonVisible = true,
                            Title = Lang._("MP3CF.SettingsPanel.CacheMessageTitle", "Cache"),
                            Message = Lang._("MP3CF.SettingsPanel.CacheClearedMessage", "The cache has been deleted!")
                        });
                msgBox.ShowDialog();


                AshInetConnector.LogFeature(AshInetMTBFeature.Delete_Cache);
            }
        }

        private void ReorgCacheButton_Click(object sender, RoutedEventArgs e)
        {
            ToolBox.BinaryCacheFiles cache = null;

            // For a two-step cache, its local part is the one reorganized; if the cache is itself
            // a BinaryCacheFiles, the second check uses it directly.
            var twoStepCache = ProcessWorkerInstance.Cache as TwoStepBinaryCache;
            if (twoStepCache != null)
                cache = twoStepCache.localC;

            var cacheFiles = ProcessWorkerInstance.Cache as ToolBox.BinaryCacheFiles;
            if (cacheFiles != null)
                cache = cacheFiles;

            // For any other cache type nothing is reorganized and no message appears.
            if (cache != null)
            {
                cache.Reorganize();

                var msgBox = new MessageBoxPanel.MessageBoxPanel(_owner,
                                                 new MessageBoxDialogOptions
                                                     {
                                                         DialogType = MessageBoxDialogType.Information,
                                                         IsCancelButtonVisible = false,
                                                         IsOkButtonVisible = true,
                                                         Title = Lang._("MP3CF.SettingsPanel.CacheMessageTitle", "Cache"),
                                                         Message = Lang._("MP3CF.SettingsPanel.CacheReorgMessage", "The cache has been reorganized!")
                                                     });
                msgBox.ShowDialog();

            }

        }

        public IEnumerable<Language> AvailableLanguages
        {
            get
            {
                
                // Builds a new list on each read, with one entry per language index that the
                // language manager reports for "MP3CF".
                var languages = new List<Language>();

                for (int lng = 0; lng < AshLangManager.GetLanguageCount("MP3CF"); lng++)
                {
                    languages.Add(new Language
                        {
                            LngFile = AshLangManager.GetLanguageFile("MP3CF", lng),
                            LngId = AshLangManager.GetLanguage("MP3CF", lng)
                        });
                }

                return languages;
            }
        }

        private void LanguageListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var llb = (ListBox)sender;
            if (llb.SelectedItem != null)
            {
                // Applies the language at once as a preview; it is stored only by Save, and Cancel
                // switches back to OldLanguage.
                AshLangManager.CurrentLanguage = ((Language)llb.SelectedItem).LngId;
            }
        }

        #endregion

        private void SaveSettings()
        {
            // Save language settings
            Settings.Default.Language = AshLangManager.CurrentLanguage.FullID;

            // Opened writable; the value is written only when the key already exists, because
            // OpenSubKey returns null for a missing key.
            using var regKey = Registry.CurrentUser.OpenSubKey(@"Software\Pelmerel\Pelmerel MP3 Cover Finder\", true);
            if (regKey != null)
            {
                regKey.SetValue("langID", AshLangManager.CurrentLanguage.FullID);
            }

            // Save Color Settings
            Settings.Default.ColorTheme = CurrentColorTheme.Id;

            // Also persists any "hide dialog" flags changed elsewhere in memory, including resets
            // made in this panel and ticks bound from message boxes.
            Settings.Default.Save();
            ModelSettings.Default.Save();
        }

        private void SetMainColor(SolidColorBrush ColorBrush)
        {
            // The plain colour resource changes at once, while the brush resource below fades over
            // time.
            Application.Current.Resources["MainColor"] = ColorBrush.Color;

            // If no MainColorBrush resource is found, only the MainColor resource is updated.
            var scb = (SolidColorBrush)Application.Current.Resources["MainColorBrush"];
            if (scb != null)
            {
                Color oldColor = scb.Color;
                // A new brush starting at the old colour replaces the resource instead of the
                // existing brush being animated, so elements using the resource switch to this
                // brush and watch it fade.
                var finalColor = new SolidColorBrush(oldColor);

                // Fades from the current colour to the target over 500 ms and stays on the target
                // colour.
                var animation = new ColorAnimation(scb.Color, ColorBrush.Color, new Duration(TimeSpan.FromMilliseconds(500.0))) { AutoReverse = false };

                finalColor.BeginAnimation(SolidColorBrush.ColorProperty, animation);

                Application.Current.Resources["MainColorBrush"] = finalColor;
            }
        }

        private void btnDetectSpeed_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs the speed test on the UI thread inside the click handler; if it throws, the
                // stored speed index stays unchanged.
                ModelSettings.Default.ConnectionSpeedIndex = ProcessWorker.Instance(false).AzureSpeedTest();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Changes only the in-memory settings; they are written by Settings.Default.Save in
        /// SaveSettings, and Cancel in this panel does not reset them.
        /// </summary>
        private void ResetShowHiddenDialogs_Click(object sender, RoutedEventArgs e)
        {
            // Reset show/dont-show dialogs settings
            Settings.Default.HideAddSongsDialog = false;
            Settings.Default.HideDownloadProposalsNowDialog = false;
            Settings.Default.HideOptimizeSecurityQueryDialog = false;
        }

        private void colorListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (colorListBox.SelectedItem != null)
            {
                // Previews the theme at once; Save stores its Id, and Cancel brings back
                // OldColorTheme.
                CurrentColorTheme = (ColorTheme)colorListBox.SelectedItem;
                if (CurrentColorTheme != null)
                {
                    SetMainColor(CurrentColorTheme.MainColorBrush);
                }
            }
        }
    }
}
