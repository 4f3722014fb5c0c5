/*
 * Wraps the native calls in a static connector gated by two flags: AshInetActive, set by the host,
 * and AshInetInitialized, set only when Initialize returns Ok and cleared by Dispose. Most methods
 * skip the library and return a neutral value unless both flags are true. The connector's enums
 * copy the numeric values of the AshInet2Api enums, so AshInetHelper converts between them with
 * plain casts. Menus come back as AshInetMenuItem objects that keep only the menu type and index,
 * and fetch the ID, text and icon from the library each time a property is read. The window handle
 * given to Shutdown or Execute is stored and reused by SendProblemReport.
 */
using System;
using System.Collections.Generic;
using Brivelin.CyUtil.Win32;
using System.Runtime.InteropServices;
using System.Collections;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows;
using Logging;

namespace ixrolia.AshInet
{
    /// <summary>
    /// StartFeature and EndFeature send a member's name (feature.ToString()), not its number, to
    /// the analytics manager. Renaming a member changes the identifier the library receives.
    /// </summary>
    public enum AshInetMTBFeature
    {
          Program_Start               =  0
        , AddFiles_FromFolder         =  1
        , AddFiles_FromMyMusic        =  2
        , AddFiles_FromITunes         =  3
        , AddFiles_FromDragAndDrop    =  4
        , ClearList_All               =  5
        , ClearList_Selected          =  6
        , DownloadProposals_All       =  7
        , DownloadProposals_Selected  =  8
        , UseBestProposals_All        =  9
        , UseBestProposals_Selected   =  10
        , Use_Cover_FromProposal      =  11
        , Use_Cover_FromFile          =  12
        , Use_Cover_FromClipboard     =  13
        , Use_Cover_FromDragAndDrop   =  14
        , Use_Title_FromProposal      =  15
        , Use_Artist_FromProposal     =  16
        , Use_AlbumYear_FromProposal  =  17
        , Open_Settings               =  18
        , PreviewPlayer_Play          =  19
        , PreviewPlayer_Previous      =  20
        , PreviewPlayer_Next          =  21
        , Open_MediaItemFilePath      =  22
        , Delete_Cover                =  23
        , Save_Details                =  24
        , Sort_ByNothing              =  25
        , Sort_ByPictureAvailable     =  26
        , Sort_ByTitle                =  27
        , Sort_ByArtist               =  28
        , Sort_ByAlbum                =  29
        , Sort_ByYear                 =  30
        , Sort_ByGenre                =  31
        , Delete_Cache                =  32
        , Open_MediaItemErrors        =  33
        , Cancel_ProposalDownload     =  34
        , RestoreOriginalData         =  35
        , MediaItem_Added             =  36
        , Use_TrackNum_FromProposal   =  37
        , Use_TrackCount_FromProposal =  38
        , AddFiles_FromFiles          =  39
        , AddFiles_FromBigList        =  40
        , ClearList_WithCover         =  41
        , DownloadProposals_WithoutCover  =  42
        , UseBestProposals_AllWithoutCover  =  43
        , Save_Cover_To_File          =  44
        , Sort_ByFileName             =  45
        , Delete_All_Tag_Information  =  46
        , MTBMatchFoundAccepted       =  47
    };
    /// <summary>
    /// Copies every AinetResult value, so GetAshInetResult can cast, for example Error (3) to Error
    /// (3).
    /// </summary>
    public enum AshInetResult
    {
        Ok = 0
        , CloseApp = 1
        , NothingToDo = 2
        , Error = 3
        , Aborted = 4
        , InvalidConfiguration = 5
        , NoLangPack = 6
        , RestartApplication = 7
        , True = 8
        , False = 9
    };

    /// <summary>
    /// The implicit values 0, 1, 2 must line up with AinetMenuType Settings, MyPelmerel and Help.
    /// </summary>
    public enum AshInetMenuType
    {
        SettingsMenue
        ,MyPelmerelMenue
        ,HelpMenue
    };

    /// <summary>
    /// Same numbers as AinetMenuID, for the casts in GetAshInetMenuID and in both Execute methods.
    /// </summary>
    public enum AshInetMenuID
    {
          Seperator             = 0
        , SettingsServiceChannel= 1
        , InetBuy               = 2
        , InetTellAFriend       = 3
        , InetMyPelmerel        = 4
        , TodaysOffers          = 5
        , Newsletter            = 6
        , PelmerelHomepage      = 7
        , PelmerelProducts      = 8
        , PelmerelSupport       = 9
        , PelmerelOnlineUpgrades = 10
        , PelmerelOnlineUpdates = 11
        , InetRegister          = 12
        , FaceBookILike         = 13
        , FaceBookShare         = 14
        , Translate             = 15
        , InetBuyStage          = 16
        , SendProblemReport     = 17
        , AnalyticsSettings     = 18
        , RegistryStart         = 19
        , RegistryEnd           = 20
    };

    /// <summary>
    /// VersionType only ever returns TrialVersion or FullVersion.
    /// </summary>
    public enum AshInetVersionType
    {
        TrialVersion
        ,FullVersion
        ,Lite
    };

    /// <summary>
    /// Empty type, used as the type argument of Log&lt;AshInetConnectorLog&gt; in LogFeature.
    /// </summary>
    public class AshInetConnectorLog { }

    public static class AshInetConnector
    {

        #region variables and properties
        /// <summary>
        /// Has to be set true before Initialize. While it is false, Initialize returns Ok without
        /// calling the library and AshInetInitialized stays false.
        /// </summary>
        public static bool AshInetActive { get; set; }
        /// <summary>
        /// Written only by Initialize, which sets it to whether the result is Ok, and by Dispose,
        /// which clears it.
        /// </summary>
        public static bool AshInetInitialized { get; private set; }

        /// <summary>
        /// Set by Shutdown and by Execute, read by SendProblemReport. Until one of those runs it
        /// holds IntPtr.Zero.
        /// </summary>
        private static IntPtr _mainWindowHandle;
        #endregion

        #region init
        /// <summary>
        /// Returns Ok without touching the library when AshInetActive is false. Otherwise it turns
        /// the AinetResult of AshInet2Api.Initialize into an AshInetResult and records whether it
        /// was Ok.
        /// </summary>
        public static AshInetResult Initialize(string ProgramStartPath, string VersionInfo, string initLangID)
        {
            // This default is what an inactive connector returns, and what NothingToDo, True and
            // False leave in place.
            AshInetResult result = AshInetResult.Ok;

            if (AshInetActive)
            {
                AshInet2Api.AinetResult AshResult = AshInet2Api.Initialize(ProgramStartPath, VersionInfo, initLangID);

                // CloseApp, RestartApplication and the failures map to their own result. NothingToDo,
                // True and False keep the Ok set above.
                switch( AshResult )
                {
                    case AshInet2Api.AinetResult.Error :
                    case AshInet2Api.AinetResult.Aborted :
                    case AshInet2Api.AinetResult.InvalidConfiguration :
                    case AshInet2Api.AinetResult.NoLangPack :
                        // A plain cast keeps the name, for example NoLangPack (6) becomes
                        // AshInetResult.NoLangPack (6).
                        result = AshInetHelper.GetAshInetResult(AshResult);
                        break;
                    case AshInet2Api.AinetResult.CloseApp :
                        result = AshInetResult.CloseApp;
                        break;
                    case AshInet2Api.AinetResult.RestartApplication :
                        result = AshInetResult.RestartApplication;
                        break;

                    case AshInet2Api.AinetResult.Ok :
                        result = AshInetResult.Ok;
                        break;
                }


                // After CloseApp, RestartApplication or a failure the connector stays uninitialized, and
                // later gated calls skip the library.
                AshInetInitialized = (result == AshInetResult.Ok);

            }

            return result;
        }

        /// <summary>
        /// The handle is stored even when the library is not called, so a later SendProblemReport
        /// still has a parent window. AshInetInitialized is left unchanged.
        /// </summary>
        public static void Shutdown(IntPtr MainWindowHandle)
        {
            _mainWindowHandle = MainWindowHandle;

            if (AshInetActive && AshInetInitialized)
            {
                Brivelin.CyUtil.Win32.AshInet2Api.ainet_Shutdown(MainWindowHandle);
            }
        }

        /// <summary>
        /// Clearing the flag first makes a second call do nothing, and gates every later call
        /// before ainet_Destroy runs.
        /// </summary>
        public static void Dispose()
        {
            if (AshInetActive && AshInetInitialized)
            {
                AshInetInitialized = false;
                Brivelin.CyUtil.Win32.AshInet2Api.ainet_Destroy();
            }
        }
        #endregion

        #region feature methods
        /// <summary>
        /// Returns an empty list when the connector is inactive or uninitialized, or when the count
        /// is zero or negative. For a count of 3 it yields items with indexes 0, 1 and 2. Each item
        /// carries the window handle for its Execute.
        /// </summary>
        private static IEnumerable<AshInetMenuItem> GetAshInetMenu(IntPtr mainWindow, AshInetMenuType menuType)
        {
            List<AshInetMenuItem> result = new List<AshInetMenuItem>();

            AshInet2Api.AinetMenuType menu = AshInetHelper.GetAshInetMenuType(menuType);

            if (!AshInetActive || !AshInetInitialized)
                return result;
            
            // The count is read once. The items read their ID, text and icon later, so the menu
            // has to stay the same while they are in use.
            int MenuItemCount = Brivelin.CyUtil.Win32.AshInet2Api.ainet_GetMenuItemsCount(menu);
     
            for (int idx = 0; idx < MenuItemCount; idx++)
            {
                result.Add(new AshInetMenuItem()
                {
                    MenuType = menuType
                    ,
                    Index = idx
                    ,
                    MainWindow = mainWindow 
                });            
            }

            return result;
        }

        public static IEnumerable<AshInetMenuItem> GetAshInetSettingsMenu(IntPtr mainWindow)
        {
            return GetAshInetMenu(mainWindow, AshInetMenuType.SettingsMenue);
        }

        public static IEnumerable<AshInetMenuItem> GetAshInetMyPelmerelMenu(IntPtr mainWindow)
        {
            return GetAshInetMenu(mainWindow, AshInetMenuType.MyPelmerelMenue);
        }

        public static IEnumerable<AshInetMenuItem> GetAshInetHelpMenu(IntPtr mainWindow)
        {
            return GetAshInetMenu(mainWindow, AshInetMenuType.HelpMenue);
        }

        /// <summary>
        /// Records a feature as a start immediately followed by an end. The info log entry is
        /// written even when the library calls were skipped.
        /// </summary>
        public static void LogFeature(AshInetMTBFeature feature)
        {
            StartFeature(feature);
            EndFeature(feature);
            Log<AshInetConnectorLog>.LogInfo("Ashinet Logfeature {0}", feature.ToString());
        }

        /// <summary>
        /// For example, Delete_Cover sends the string "Delete_Cover".
        /// </summary>
        public static void StartFeature(AshInetMTBFeature feature)
        {
            if (AshInetActive && AshInetInitialized)
            {
                AshInet2Api.ainet_AnalyticsManagerStartFeature(feature.ToString());
            }
        }

        public static void EndFeature(AshInetMTBFeature feature)
        {
            if (AshInetActive && AshInetInitialized)
            {
                AshInet2Api.ainet_AnalyticsManagerEndFeature(feature.ToString());
            }
        }

        /// <summary>
        /// Returns false without calling the library when the connector is inactive or
        /// uninitialized.
        /// </summary>
        public static bool OpenWebTargetInBrowser(string sTarget, string sAdditionalParams)
        {
            bool result = false;

            if (AshInetActive && AshInetInitialized)
            {
                result = AshInet2Api.ainet_OpenWebTargetInBrowser2(sTarget, sAdditionalParams);
            }

            return result;
        }

        /// <summary>
        /// Sends nothing unless ainet_CanContactSupport returns True (8). Any other result, Ok
        /// included, ends the method. In the True branch, logFiles must not be null, because the
        /// foreach would throw.
        /// </summary>
        public static void SendProblemReport(IEnumerable<string> logFiles, string AdditionalText)
        {

            if (AshInetActive && AshInetInitialized)
            {
                AshInetResult result = AshInetHelper.GetAshInetResult(Brivelin.CyUtil.Win32.AshInet2Api.ainet_CanContactSupport(_mainWindowHandle));
                if (result == AshInetResult.True)
                {
                    // Clears files left from an earlier report, so each report holds only the text
                    // and files added below.
                    Brivelin.CyUtil.Win32.AshInet2Api.ainet_ProblemReportClearFiles();

                    Brivelin.CyUtil.Win32.AshInet2Api.ainet_ProblemReportAddTextInMemory(AdditionalText, ".txt");
                    foreach (var item in logFiles)
                    {
                        Brivelin.CyUtil.Win32.AshInet2Api.ainet_ProblemReportAddFile(item);
                    }

                    // Uses the stored handle from the last Shutdown or Execute, which is
                    // IntPtr.Zero if neither has run.
                    Brivelin.CyUtil.Win32.AshInet2Api.ainet_ProblemReportSend(_mainWindowHandle);

                }

                
            } //- INITIALIZED
        }

        /// <summary>
        /// Returns string.Empty when the library is not called. Marshal.PtrToStringAuto reads a
        /// UTF-16 string on Windows and returns null for IntPtr.Zero.
        /// </summary>
        public static string GetRegistrationKey()
        {
            string key = string.Empty;

            if (AshInetActive && AshInetInitialized)
            {
                IntPtr keyPtr = Brivelin.CyUtil.Win32.AshInet2Api.ainet_RegistrationManagerGetKey();

                key = Marshal.PtrToStringAuto(keyPtr);

                // Binds to the IntPtr overload of ainet_FreeWideString, and runs after the string
                // has been read into managed memory.
                Brivelin.CyUtil.Win32.AshInet2Api.ainet_FreeWideString(keyPtr);
            }

            return key;
        }

        /// <summary>
        /// An inactive or uninitialized connector reports FullVersion. Only an initialized one can
        /// report TrialVersion, when the library says it is not a full version.
        /// </summary>
        public static AshInetVersionType VersionType()
        {
            if (AshInetActive && AshInetInitialized)
            {
                if (Brivelin.CyUtil.Win32.AshInet2Api.ainet_RegistrationManagerIsFullVersion() == false)
                    return AshInetVersionType.TrialVersion;

                return AshInetVersionType.FullVersion;
            }
            else
            {
                return AshInetVersionType.FullVersion;
            }
        }

        /// <summary>
        /// Calls ainet_SetProductLang directly; it does not read AshInetActive or
        /// AshInetInitialized.
        /// </summary>
        public static void SetProductLanguage(string Name)
        {
            Brivelin.CyUtil.Win32.AshInet2Api.ainet_SetProductLang(Name);
        }

        /// <summary>
        /// Stores the handle for SendProblemReport, then passes the ID to ainet_ProcessMenuItem as
        /// its int value.
        /// </summary>
        public static AshInetResult Execute(IntPtr MainWindowHandle, AshInetMenuID id)
        {
            _mainWindowHandle = MainWindowHandle;
            return AshInetHelper.GetAshInetResult(Brivelin.CyUtil.Win32.AshInet2Api.ainet_ProcessMenuItem(_mainWindowHandle, (int)id));            
        }
        #endregion
    } //- ASH INET CONNCTOR

    /// <summary>
    /// Keeps only the menu type, index and window handle. ID, Text and Image call the library again
    /// on every read, so reading them in a loop repeats the native calls.
    /// </summary>
    public class AshInetMenuItem
    {
        public AshInetMenuType MenuType { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// Converts twice: the menu type to AinetMenuType for the call, and the returned
        /// AinetMenuID to AshInetMenuID.
        /// </summary>
        public AshInetMenuID ID
        {
            get
            {
                return AshInetHelper.GetAshInetMenuID(Brivelin.CyUtil.Win32.AshInet2Api.ainet_GetMenuItemsID(AshInetHelper.GetAshInetMenuType(MenuType), Index));
            }
        }

        public string Text
        {
            get
            {
                // Marshal.PtrToStringAuto reads the returned pointer as UTF-16 on Windows, and
                // gives null when it is IntPtr.Zero.
                return Marshal.PtrToStringAuto(Brivelin.CyUtil.Win32.AshInet2Api.ainet_GetMenuItemsText(AshInetHelper.GetAshInetMenuType(MenuType), Index));
            }
        }

        public BitmapSource Image
        {
            get
            {
                // The pointer returned by ainet_GetMenuItemsImage is used as an icon handle.
                return BitmapSourceFromHandle(Brivelin.CyUtil.Win32.AshInet2Api.ainet_GetMenuItemsImage(AshInetHelper.GetAshInetMenuType(MenuType), Index));
            }
        }

        public IntPtr MainWindow { get; set; }

        /// <summary>
        /// Returns null for IntPtr.Zero. Otherwise the all-zero Int32Rect counts as empty, so the
        /// whole icon is converted, and FromEmptyOptions keeps the icon's own size.
        /// </summary>
        static System.Windows.Media.Imaging.BitmapSource BitmapSourceFromHandle(IntPtr IconHandle)
        {
            if (IconHandle != IntPtr.Zero)
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(IconHandle
                                                                                 , new System.Windows.Int32Rect(0, 0, 0, 0)
                                                                                 , System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reading ID makes one library call, and ainet_ProcessMenuItem makes a second one, using
        /// this item's stored MainWindow.
        /// </summary>
        public AshInetResult Execute()
        {
            return AshInetHelper.GetAshInetResult(Brivelin.CyUtil.Win32.AshInet2Api.ainet_ProcessMenuItem(MainWindow, (int)ID));
        }
    } //-ASH INET MENU ITEM

    /// <summary>
    /// All three conversions are plain casts, so they are correct only while the paired enums keep
    /// the same numeric values.
    /// </summary>
    public static class AshInetHelper
    {
        #region enum conversion
        /// <summary>
        /// For example, HelpMenue (2) becomes AinetMenuType.Help (2).
        /// </summary>
        public static AshInet2Api.AinetMenuType GetAshInetMenuType(AshInetMenuType ashInetMenuType)
        {
            return (Brivelin.CyUtil.Win32.AshInet2Api.AinetMenuType)ashInetMenuType;
        }

        public static AshInetResult GetAshInetResult(AshInet2Api.AinetResult ainetResult)
        {
            return(AshInetResult)ainetResult;
        }

        /// <summary>
        /// A number with no member in AshInetMenuID passes through as that unnamed value; no
        /// exception is thrown.
        /// </summary>
        public static AshInetMenuID GetAshInetMenuID(AshInet2Api.AinetMenuID ainetMenuId)
        {
            return (AshInetMenuID)ainetMenuId;
        }
        #endregion
    } //- ASH INET HELPER

}
