/*
 * Runs the WPF application's start-up and shut-down. Start-up hooks three unhandled-exception
 * handlers, quits if another instance is already running, and adds trace listeners. It then
 * initializes the AshInet connector with the assembly version and a language ID, and its result
 * decides whether the app closes, restarts or goes on to set its language and colour theme. On
 * exit it disposes the worker and the connector, releases the single-instance claim and, when
 * ExitAndRestart asked for it, starts the executable again with the saved parameters.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.IO;
using System.Xml.Serialization;
using ToolBox;
using System.Threading.Tasks;
using Logging;
using Microsoft.Win32;
using System.ServiceModel;
using MTBGUI.ExceptionDialog;
using Ash_Lang2;
using Ash_Lang2.Interop;
using LangID2.Interop;
using ALDATO.Licensing;
using ALDATO.EcoSystem;

namespace MTBGUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        #region --- Methoden ---

        protected override void OnStartup (StartupEventArgs e)
        {
            // The handlers are attached first, so exceptions thrown by the rest of start-up
            // already reach them.
            Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            // When another instance holds this ID, this one shuts down before any logging or
            // connector set-up.
            if (SingleInstance.CheckIfAppIsAlreadyRunning ("{45C1BEF0-DB35-45EA-89BD-7F1477ACEE0F}", true, true)) {
                Shutdown ();
                return;
            }

            // Any failure while adding listeners is swallowed, so start-up goes on without the
            // file log.
            try
            {
                // The log file a problem report carries, in the user's application data folder (a
                // config file can name no per-user folder).
                Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(PathEx.GetUserAppDataPath(true), "MTBGUI.log")));

                // The extra listener is resolved by assembly-qualified name; when that assembly
                // can't be found, type stays null and only the file listener is added.
                var type = Type.GetType("SmartInspectListener.TraceListenerSI, SmartInspectListener");

                if (type != null){
                    System.Diagnostics.Trace.Listeners.Add((System.Diagnostics.TraceListener)Activator.CreateInstance(type));
                }
            }
            catch {}

            Logging.Log<App>.LogInfo("OnStartup - Logging activated.");

            ixrolia.AshInet.AshInetConnector.AshInetActive = true;

            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string langID = GetCurrentLanguageID();

            var initResult = ixrolia.AshInet.AshInetConnector.Initialize(AppDomain.CurrentDomain.BaseDirectory, string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build), langID);
            // Only Ok runs base.OnStartup, the language and the theme. Every other result
            // skips them, yet the licence key is still set afterwards.
            switch (initResult)
            {
                case ixrolia.AshInet.AshInetResult.CloseApp:
                    {
                        Current.Shutdown();
                        break;
                    }
                case ixrolia.AshInet.AshInetResult.RestartApplication:
                    {
                        System.Windows.Forms.Application.Restart();
                        break;
                    }
                case ixrolia.AshInet.AshInetResult.Ok:
                    {
                        ixrolia.AshInet.AshInetConnector.StartFeature(ixrolia.AshInet.AshInetMTBFeature.Program_Start);

                        base.OnStartup(e);
                        initAshLang(langID);
                        initColorTheme();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            // This runs after every branch of the switch, so the licensing key is set whatever the
            // initialization result was.
            ALDATO.Licensing.LicenseManager.RegKey = ixrolia.AshInet.AshInetConnector.GetRegistrationKey();
        }

        private void initColorTheme()
        {
            // The saved setting is matched to a theme ID without regard to case, and the first
            // theme is the fallback. theme is null only when the list is empty, and the resources
            // are then left unchanged.
            var theme = ColorThemes.Themes.FirstOrDefault(x => string.Compare(x.Id, MTBGUI.Properties.Settings.Default.ColorTheme, StringComparison.InvariantCultureIgnoreCase) == 0)
                        ?? ColorThemes.Themes.FirstOrDefault();

            if (theme != null)
            {
                // Both the colour and the brush are stored, so resources that look up either key
                // get the theme.
                Current.Resources["MainColor"] = theme.MainColorBrush.Color;
                Current.Resources["MainColorBrush"] = theme.MainColorBrush;
            }
        }

        protected override void OnActivated (EventArgs e)
        {
            base.OnActivated (e);
        }

        void Current_DispatcherUnhandledException (object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try {
                // Marking the exception handled keeps the app running after a UI-thread exception;
                // these exceptions are only logged and show no dialog.
                e.Handled = true;
                Logging.Log<App>.StackTrace ("Current_DispatcherUnhandledException", 1/*skip first entry*/, TraceEventType.Information);
                Logging.Log<App>.LogException (e.Exception, "Exception catched by App", TraceEventType.Error);
            }
            catch {}
        }

        /// <summary>
        /// Logs the exception and, unless it is the OperationCanceledException that ExitAndRestart
        /// throws, shows a modal dialog on the UI thread. Invoke is synchronous, so the calling
        /// thread waits until the dialog is closed.
        /// </summary>
        private static void ShowExceptionDialog (Exception exception)
        {
            Logging.Log<App>.LogException (exception, "Exception catched by App", TraceEventType.Error);
            if (!(exception is OperationCanceledException)) {
                Current.Dispatcher.Invoke (
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new Action (() => {
                        ExceptionDialog.ExceptionDialog dlg = new ExceptionDialog.ExceptionDialog ("Fatal exception occurred!", exception);
                        dlg.ShowDialog ();
                    })
                );
            }
        }

        public string GetUserDebugInfo ()
        {
            // RegKey is the value that OnStartup assigns from the connector as its last step.
            return string.Format ("UserID: {0}, UserKey: {1}, FirstVendingContext: {2}", LicenseManager.UniqueID, LicenseManager.RegKey, LicenseManager.FirstVendingContext);
        }

        void CurrentDomainOnUnhandledException (object sender, UnhandledExceptionEventArgs e)
        {
            try {
                Logging.Log<App>.StackTrace ("CurrentDomainOnUnhandledException", 1/*skip first entry*/, TraceEventType.Information);

                // Non-Exception objects are replaced with a placeholder, so the dialog always
                // receives an Exception.
                var exception = e.ExceptionObject as Exception ?? new Exception ("invalid ExceptionObject");
                ShowExceptionDialog (exception);
            }
            catch {}
        }

        private void TaskScheduler_UnobservedTaskException (object sender, UnobservedTaskExceptionEventArgs e)
        {
            try {
                // Marking the task exception observed makes the runtime treat it as handled, not
                // as unobserved.
                e.SetObserved ();
                Logging.Log<App>.StackTrace ("TaskScheduler_UnobservedTaskException", 1/*skip first entry*/, TraceEventType.Information);
                Logging.Log<App>.LogException (e.Exception, "Exception catched by App", TraceEventType.Error);
                // The flattened form puts the inner exceptions of nested AggregateExceptions into
                // one level, so the second log entry lists all of them directly.
                Logging.Log<App>.LogException (e.Exception.Flatten (), "Exception catched by App (flattened)", TraceEventType.Error);
            }
            catch {}
        }

        #region restart my process

        /// <summary>
        /// Set by ExitAndRestart and read in OnExit after shutdown.
        /// </summary>
        bool RestartApp { get; set; }
        string RestartParameters { get; set; }

        /// <summary>
        /// Records the restart request, asks the app to shut down, then throws
        /// OperationCanceledException so the caller's remaining code doesn't run.
        /// ShowExceptionDialog logs that exception type but shows no dialog for it.
        /// </summary>
        public void ExitAndRestart (string parameters)
        {
            RestartApp = true;
            RestartParameters = parameters;
            this.Shutdown ();

            throw new OperationCanceledException ();
        }

        #endregion

        protected override void OnExit(ExitEventArgs e)
        {
            // The worker and the connector are released before base.OnExit; the feature started in
            // OnStartup is ended before the connector is disposed.
            ProcessWorker.DisposeInstance();
            ixrolia.AshInet.AshInetConnector.EndFeature(ixrolia.AshInet.AshInetMTBFeature.Program_Start);
            ixrolia.AshInet.AshInetConnector.Dispose();
            base.OnExit(e);

            // The single-instance claim is released before the relaunch, and the new process runs
            // the same instance check at start-up.
            SingleInstance.AppIsExiting();
            if (RestartApp) {
                // The executable path comes from the location of this assembly, with the
                // parameters passed to ExitAndRestart.
                System.Diagnostics.Process.Start (GetType ().Assembly.Location, RestartParameters);
            }
        }

        /// <summary>
        /// Picks the language in order: the registry value langID, then the Language setting, then
        /// the installed UI culture name (such as "de-DE"). Blank or whitespace-only values count
        /// as missing at each step.
        /// </summary>
        private string GetCurrentLanguageID()
        {
            string langID = string.Empty;
            using Microsoft.Win32.RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Pelmerel\\Pelmerel MP3 Cover Finder\\");
            if (key != null)
            {
                // A missing value yields the empty default, which sends the lookup on to the
                // settings.
                langID = key.GetValue("langID", "").ToString();
            }

            string lang;
            if (!string.IsNullOrWhiteSpace(langID))
            {
                lang = langID;
            }
            else
            {
                lang = MTBGUI.Properties.Settings.Default.Language;
            }

            if (string.IsNullOrWhiteSpace(lang))
            {
                var currentCulture = System.Globalization.CultureInfo.InstalledUICulture;
                lang = currentCulture.Name;

                Logging.Log<App>.LogInfo("Default language not found!");
                Logging.Log<App>.LogInfo("Current CultureInfo on system is {0}.", new object[] { currentCulture.ToString() });
            }

            return lang;
        }

        /// <summary>
        /// Registers the lang folder beside the executing assembly as the language-file source,
        /// then sets the current language and passes the same ID to the connector. It runs only on
        /// the Ok path of OnStartup.
        /// </summary>
        private void initAshLang(string initLanguageID)
        {
            string rootPath = System.IO.Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location).FullName;
            string pathToLanguageFiles = System.IO.Path.Combine(rootPath, @"lang\");
            AshLangManager.Add(pathToLanguageFiles, "MP3CF-", "MP3CF");

            Logging.Log<App>.LogInfo("Changing language to {0}.", new object[] { initLanguageID });
            AshLangManager.CurrentLanguage = new LanguageID(initLanguageID);

            ixrolia.AshInet.AshInetConnector.SetProductLanguage(initLanguageID);
        }

        #endregion

    }
}
