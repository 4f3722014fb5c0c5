/*
 * Declares the entry points of the native library ash_inet2.dll, with the constants and enums
 * whose numeric values must match what that library passes and returns. Every string argument is
 * marshalled explicitly as a null-terminated UTF-16 string (LPWStr). Strings the library hands
 * back arrive as IntPtr, and a matching ainet_Free* function is declared to release them.
 * Initialize runs the setup sequence in a fixed order: ainet_Init with the API version, then
 * product, folder, registry and option settings, then the registration and analytics managers, and
 * last ainet_StartAllChecks, whose result is the only one returned to the caller.
 */
using System;

namespace Brivelin.CyUtil.Win32
{
    public sealed class AshInet2Api
    {
        /// <summary>
        /// Private, so the class cannot be instantiated; every member is static or a constant.
        /// </summary>
        private AshInet2Api()
        { }

        /// <summary>
        /// Version number that Initialize passes to ainet_Init.
        /// </summary>
        public const Int32 AINET_API_VERSION = 2;
        /// <summary>
        /// Int32 forms of false and true for Int32 flag parameters such as bActivate of
        /// ainet_SetOption.
        /// </summary>
        public const Int32 AINET_FALSE = 0;
        public const Int32 AINET_TRUE = 1;
        /// <summary>
        /// These two equal AinetResult.CloseApp (1) and AinetResult.RestartApplication (7), so
        /// either can be compared with a raw result value.
        /// </summary>
        public const Int32 AINET_CloseApp = 1;
        public const Int32 AINET_RestartApplication = 7;
        /// <summary>
        /// Option numbers for the nOption parameter of ainet_SetOption.
        /// </summary>
        public const Int32 AINET_OP_USE_SETTINGS_DIALOG = 0; //default
        /// <summary>
        /// Initialize turns this option on by passing AINET_TRUE.
        /// </summary>
        public const Int32 AINET_OP_NO_DARK_PARENT_WINDOW = 1;

        /// <summary>
        /// Item identifiers returned by ainet_GetMenuItemsID. Their int values are passed back to
        /// ainet_ProcessMenuItem. AshInetMenuID in the connector repeats the same numbers so that a
        /// plain cast converts between the two.
        /// </summary>
        public enum AinetMenuID
        {
            Seperator = 0,
            SettingsServiceChannel = 1,
            InetBuy = 2,
            InetTellAFriend = 3,
            InetMyPelmerel = 4,
            TodaysOffers = 5,
            Newsletter = 6,
            PelmerelHomepage = 7,
            PelmerelProducts = 8,
            PelmerelSupport = 9,
            PelmerelOnlineUpgrades = 10,
            PelmerelOnlineUpdates = 11,
            InetRegister = 12,
            FaceBookILike = 13,
            FaceBookShare = 14,
            Translate = 15,
            InetBuyStage = 16,
            SendProblemReport       = 17,
            AnalyticsSettings       = 18,
            RegistryStart           = 19,
            RegistryEnd             = 20
        };

        /// <summary>
        /// Which menu ainet_GetMenuItemsCount, ainet_GetMenuItemsID, ainet_GetMenuItemsText and
        /// ainet_GetMenuItemsImage read from. AshInetMenuType has to keep the same numbering for
        /// its cast.
        /// </summary>
        public enum AinetMenuType
        {
            Settings = 0,
            MyPelmerel = 1,
            Help = 2
        };

        /// <summary>
        /// Result codes of several library calls. AshInetResult copies every value one to one. True
        /// and False (8, 9) are what ainet_CanContactSupport is compared against in
        /// SendProblemReport.
        /// </summary>
        public enum AinetResult
        {
            Ok = 0,
            CloseApp = 1,
            NothingToDo = 2,
            Error = 3,
            Aborted = 4,
            InvalidConfiguration = 5,
            NoLangPack = 6,
            RestartApplication = 7,
            True        = 8,
            False      = 9
        };

        /// <summary>
        /// Has to be the first call into the library, as Initialize shows. The Int32 it returns is
        /// not examined there.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern Int32 ainet_Init(Int32 nVersion);

        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern void ainet_SetOption(Int32 nOption, Int32 bActivate);

        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern void ainet_SetBaseFolder([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sBaseFolder);

        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern void ainet_SetProductID([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sProduct);

        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern void ainet_SetProductVersion([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sVersion);

        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern void ainet_SetProductName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sName);

        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern void ainet_SetProductLang([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sLang);

        /// <summary>
        /// Takes a parent window handle for any UI it shows; Initialize passes IntPtr.Zero, so no
        /// parent window is given.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern AinetResult ainet_StartAllChecks(IntPtr hParentWnd);

        /// <summary>
        /// Numeric values of the standard Win32 predefined root keys, passed as the hBaseKey
        /// argument of the ainet_Set*RegistryKey functions. The key path strings are relative to
        /// these roots.
        /// </summary>
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);

        /// <summary>
        /// Sets the machine-wide registry location; Initialize pairs it with HKEY_LOCAL_MACHINE.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern void ainet_SetRegistryKey(UIntPtr hBaseKey, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sKey);

        /// <summary>
        /// Same relative path as ainet_SetRegistryKey, but Initialize roots it at
        /// HKEY_CURRENT_USER.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern void ainet_SetUserRegistryKey(UIntPtr hBaseKey, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sKey);

        /// <summary>
        /// The connector calls this from its Shutdown, passing the main window handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern void ainet_Shutdown(IntPtr hParentWnd);

        /// <summary>
        /// Takes no arguments. The connector's Dispose clears AshInetInitialized before calling it,
        /// so later gated connector calls no longer reach the library.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern void ainet_Destroy();

        /// <summary>
        /// Init AnalyticsManager 
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern AinetResult ainet_InitAnalyticsManager();

        /// <summary>
        /// Starting data generating feature 
        /// </summary>
        /// <param name="sID">Feature ID</param>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern void ainet_AnalyticsManagerStartFeature([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sID);

        /// <summary>
        /// Ending data generating feature 
        /// </summary>
        /// <param name="sID">Feature ID</param>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern void ainet_AnalyticsManagerEndFeature([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sID);

        /// <summary>
        /// Check Data-Protection and ask for permission to contact the support 
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern AinetResult ainet_CanContactSupport(IntPtr hParentWnd);

        /// <summary>
        /// Clear list of files 
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern AinetResult ainet_ProblemReportClearFiles();

        /// <summary>
        /// Add a File to the problem report 
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern AinetResult ainet_ProblemReportAddFile([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string filename);

        /// <summary>
        /// Send Problem Report 
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern AinetResult ainet_ProblemReportSend(IntPtr hParentWnd);

        /// <summary>
        /// Get the Registration-Key  
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern IntPtr ainet_RegistrationManagerGetKey();

        /// <summary>
        /// The connector's GetRegistrationKey holds an IntPtr, so it binds to the IntPtr overload
        /// of this function declared further down, not to this string overload.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern void ainet_FreeWideString([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string str);

        /// <summary>
        /// Return type of ainet_RegistrationManagerGetSharewareType, numbered 0 to 6.
        /// </summary>
        public enum AinetSharewareType
        {
            SW_10DaysPlus20 = 0,
            SW_10DaysPlusVNR = 1,
            SW_10DaysPlus30 = 2,
            SW_FreeVersion = 3,
            SW_FullVersion = 4,
            SW_1DayPlus6  = 5,
            SW_1DayPlusVNR = 6
        };

        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern AinetSharewareType ainet_RegistrationManagerGetSharewareType();

        /// <summary>
        /// With no MarshalAs attribute, the bool return is marshalled as a 4-byte Win32 BOOL, so
        /// any non-zero value reads as true. The connector's VersionType maps false to
        /// TrialVersion.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern bool ainet_RegistrationManagerIsFullVersion();

        /// <summary>
        /// Takes a parent window handle and returns an AinetResult.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern AinetResult ainet_StartManualUpdateCheck(IntPtr hParentWnd);

        /// <summary>
        /// Its bool result is passed through unchanged by the connector's OpenWebTargetInBrowser.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern bool ainet_OpenWebTargetInBrowser2([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sTarget,
                                                  [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sAdditionalParams);

        /// <summary>
        /// SendProblemReport calls this with free text and the extension ".txt", after clearing the
        /// file list and before adding files.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern AinetResult ainet_ProblemReportAddTextInMemory([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]  string pAttachment, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]  string pExtension);

        /// <summary>
        /// Number of items in the given menu. Valid nIndex values for the three per-item getters
        /// below run from 0 to this count minus one.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern Int32 ainet_GetMenuItemsCount(AinetMenuType menu);

        /// <summary>
        /// The enum is marshalled as its underlying int, so any value the library returns is
        /// accepted, including one with no named member.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern AinetMenuID ainet_GetMenuItemsID(AinetMenuType menu, Int32 nIndex);

        /// <summary>
        /// The return type is IntPtr, so the marshaller neither converts nor frees the native wide
        /// string; reading it is left to the caller, as AshInetMenuItem.Text does.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern IntPtr ainet_GetMenuItemsText(AinetMenuType menu, Int32 nIndex);
        //    AINET_WRAPPER  const wchar_t* ainet_GetMenuItemsText(ainetMenuType_t menu, int32_t nIndex);

        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern IntPtr ainet_GetMenuItemsImage(AinetMenuType menu, Int32 nIndex);

        /// <summary>
        /// nID is the int form of an AinetMenuID value, as cast by both Execute methods in the
        /// connector.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern AinetResult ainet_ProcessMenuItem(IntPtr hParentWnd, Int32 nID);

        /// <summary>
        /// Returns a pointer to a native wide string, per the signature in the comment below. A
        /// plain IntPtr is not freed automatically, and ainet_FreeString is declared right after
        /// it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern IntPtr ainet_GetProductDisplayVersion([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sVersion);
        //wchar_t* ainet_GetProductDisplayVersion(const wchar_t *sVersion)

        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern void ainet_FreeString(IntPtr sBuffer);
        //void ainet_FreeString(wchar_t *sBuffer);

        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern void ainet_FreeWideString(IntPtr sBuffer);

        /// <summary>
        /// Takes six wide strings. Initialize supplies the MTBAccess Secret, KeyVersion and ID
        /// values, then three fixed words for sVal1 to sVal3. The Int32 result is not examined.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern Int32 ainet_InitRegistrationManager( [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sSecret,
                                                                  [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sKeyVersion,
                                                                  [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sKeyID,
                                                                  [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sVal1,
                                                                  [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sVal2,
                                                                  [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sVal3);
        //int32_t ainet_InitRegistrationManager(const wchar_t *sSecret,const wchar_t *sKeyVersion,const wchar_t *sKeyID,const wchar_t *sVal1,const wchar_t *sVal2,const wchar_t *sVal3);

        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern void ainet_SetRegisterRegistryKey(UIntPtr hBaseKey, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sKey);
        //AINET_WRAPPER  void ainet_SetRegisterRegistryKey(ainet_HKey hBaseKey, const wchar_t *sKey);

        [System.Runtime.InteropServices.DllImport("ash_inet2.dll")]
        public static extern void ainet_SetSystemRegistryKey(UIntPtr hBaseKey, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sKey);

        /// <summary>
        /// Runs in order: ainet_Init, base folder, the product ID "0090", version, name and
        /// language, registry roots, the dark-parent option, registration and analytics managers,
        /// then the full check. Only the AinetResult of ainet_StartAllChecks reaches the caller.
        /// The connector turns it into AshInetResult and sets AshInetInitialized from it.
        /// </summary>
        public static AinetResult Initialize(string ProgramStartPath, string VersionInfo, string initLangID)
        {
            // Has to come before every setter below, since it passes the API version the rest of
            // the calls rely on.
            ainet_Init(AINET_API_VERSION);
            ainet_SetBaseFolder(ProgramStartPath);
            ainet_SetProductID("0090");
            ainet_SetProductVersion(VersionInfo);
            ainet_SetProductName(MTBAccess.ProductName);
            ainet_SetProductLang(initLangID);

            // With the MTBAccess values this is HKEY_LOCAL_MACHINE\Software\Pelmerel\Pelmerel MP3
            // Cover Finder\ash_inet. The next call uses the same relative path under
            // HKEY_CURRENT_USER.
            ainet_SetRegistryKey(HKEY_LOCAL_MACHINE, MTBAccess.SoftwareKey + "\\" + MTBAccess.CompanyName + "\\" + MTBAccess.ApplicationName + "\\ash_inet");
            ainet_SetUserRegistryKey(HKEY_CURRENT_USER, MTBAccess.SoftwareKey + "\\" + MTBAccess.CompanyName + "\\" + MTBAccess.ApplicationName + "\\ash_inet");

     
            ainet_SetOption(AINET_OP_NO_DARK_PARENT_WINDOW, AINET_TRUE);
            // Unlike the other key calls, this path is built from SoftwareKey and the literal
            // "Microsoft", rooted at HKEY_CURRENT_USER.
            ainet_SetRegisterRegistryKey(HKEY_CURRENT_USER, MTBAccess.SoftwareKey + "\\" + "Microsoft");
            // Same HKEY_CURRENT_USER path as the ainet_SetUserRegistryKey call above.
            ainet_SetSystemRegistryKey(HKEY_CURRENT_USER, MTBAccess.SoftwareKey + "\\" + MTBAccess.CompanyName + "\\" + MTBAccess.ApplicationName + "\\ash_inet");

            // Runs after all product and registry settings are in place and before
            // ainet_StartAllChecks.
            ainet_InitRegistrationManager(MTBAccess.Secret, MTBAccess.KeyVersion, MTBAccess.ID, "MasterController","QueueModule", "ChainerService");

            ainet_InitAnalyticsManager();

            // IntPtr.Zero is given as the parent window.
            return ainet_StartAllChecks(System.IntPtr.Zero);
        }


        
    }//CLASS
} //NAMESPACE
