/*
 * Wraps a tracking manager from an external analytics library: it configures the manager once,
 * gates every event send on two static flags, and holds back events raised too early. Init fetches
 * the shared manager instance and gathers device, version, language and region settings through
 * GetSettingReady. It then records the init result and the send permission in _IsBIInitFlag and
 * _IsBISendEnableFlag. The send methods check both flags before forwarding to the manager, while
 * BISendEventNoWaitCombo_Async queues events as long as init has not succeeded.
 * DequeueWaitingItems has to run after Init to flush that queue, or to discard it when init or
 * sending is off.
 */
using TelroLia.Utils;
using BusinessIntelligenceCollection;
using BusinessIntelligenceCollection.Collection;
using Microsoft.Win32;
using System.Collections.Generic;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Windows;


namespace TelroLia.Managers
{
    internal static class BIManager
    {
        [DllImport("BriveriaATKHelper.dll", SetLastError = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern bool ACPI_ATK_DSTS(Int32 arg, ref UInt64 returnValue);
        private const string ATK_HELPER_FILE_NAME = "BriveriaATKHelper.dll";


        /// <summary>
        /// Log tag made of the shared prefix followed by the class name, passed to every LogManager
        /// call here.
        /// </summary>
        public static string TAG = GlobalVariable.TAG + nameof(BIManager);

        /// <summary>
        /// HKLM key whose DisplayVersion value becomes the service version reported to Init.
        /// </summary>
        private const string REG_PATH_SERVICE = "SOFTWARE\\BRIVERIA\\AIFramework\\AIFrameworkService";
        /// <summary>
        /// HKCU key whose Name value supplies the user's region string.
        /// </summary>
        private const string REG_PATH_GEO = @"Control Panel\International\Geo";
        /// <summary>
        /// HKLM key holding the BITest value; "1" turns on the debug setting passed to Init.
        /// </summary>
        private const string REG_PATH_BI_TEST = "SOFTWARE\\BRIVERIA\\BIConfig\\MuseTree";

        private const string REG_SWRMGR_UUID_PATH = @"SOFTWARE\BRIVERIA\Config";
        private const string REG_SWRMGR_WOW64_UUID_PATH = @"SOFTWARE\WOW6432Node\BRIVERIA\Config";
        private const string REG_PROART_UUID_PATH = "SOFTWARE\\BRIVERIA\\MuseTree";
        private const string TRACK_ID = "YOUR_BI_TRACK_ID";


        /// <summary>
        /// Working folder handed to the tracking manager; Init creates it if it is missing.
        /// </summary>
        private static readonly string APP_WIN32_DATA_FOLDER = Path.Combine(GlobalVariable.LocalDataPath, @"BRIVERIA\MuseTree\Abi");
        /// <summary>
        /// Built from the same base path as the working folder, so it always lies inside that
        /// folder.
        /// </summary>
        public static readonly string BIDB_FILE_PATH = Path.Combine(GlobalVariable.LocalDataPath, @"BRIVERIA\MuseTree\Abi\BI.bidb");

        /// <summary>
        /// True only after the tracking manager's Init reported success; every send and web-post
        /// call checks it, and BISendEventNoWaitCombo_Async queues events while it is false.
        /// </summary>
        private static bool _IsBIInitFlag = false;
        /// <summary>
        /// Send permission filled in by reference from GetSettingReady during Init; while it is
        /// false, sends are dropped and DequeueWaitingItems discards the queue.
        /// </summary>
        private static bool _IsBISendEnableFlag = false;

        /// <summary>
        /// Shared manager instance, fetched once; SetLanguageCode and SetWebApiRegion only need it
        /// non-null, while the send methods rely on _IsBIInitFlag instead.
        /// </summary>
        private static BusinessIntelligenceCollection.Collection.BITrackingManager _BITrackingManager = null;

        /// <summary>
        /// Events held back until Init succeeds; only BISendEventNoWaitCombo_Async fills it and
        /// only DequeueWaitingItems empties it.
        /// </summary>
        private static Queue<BIData> _BIDataQueue = new Queue<BIData>();

        /// <summary>
        /// One deferred event, holding the same arguments BISendEventNoWaitCombo_Async received so
        /// that it can be replayed unchanged.
        /// </summary>
        internal class BIData
        {
            internal BI_SUBJECTS Subject { get; set; }
            internal string Category { get; set; }
            internal BI_BEHAVIOR Action { get; set; }
            internal BI_PAGES Page { get; set; }
            internal int Ecid { get; set; }
            internal uint Count { get; set; }
        }


        /// <summary>
        /// Deliver BIEvents in BIDataQueue queue
        /// </summary>
        public static void DequeueWaitingItems()
        {
            try
            {
                // The drain runs on its own thread because it sleeps between sends; with
                // IsBackground false, the process waits for it to finish before exiting.
                Thread thd = new Thread(new ThreadStart(delegate
                    {
                        try
                        {
                            if (_BIDataQueue is not null)
                            {
                                // Both flags must be set; otherwise the queued events could never
                                // be sent, so they are cleared rather than kept.
                                if (_IsBIInitFlag && _IsBISendEnableFlag)
                                {
                                    while (_BIDataQueue.Count > 0)
                                    {
                                        var biData = _BIDataQueue.Dequeue();
                                        if (biData is not null)
                                        {
                                            // Replayed through the queueing overload; because both
                                            // flags are set at this point, it sends the event
                                            // rather than queuing it again.
                                            BISendEventNoWaitCombo_Async(biData.Subject, biData.Category, biData.Action, biData.Page, biData.Count, biData.Ecid);
                                        }
                                        // Spaces the sends 200 ms apart, so a queue of five events
                                        // takes about one second to drain.
                                        Thread.Sleep(200);
                                    }
                                }
                                else
                                {
                                    _BIDataQueue.Clear();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Log(TAG, $"HResult: 0x{ex.HResult:X8}, Message: {ex.Message}", nameof(DequeueWaitingItems));
                            LogManager.Log(TAG, $"StackTrace: {ex.StackTrace}", nameof(DequeueWaitingItems));
                        }
                    }))
                { IsBackground = false };

                thd.Start();
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, $"HResult: 0x{ex.HResult:X8}, Message: {ex.Message}", nameof(DequeueWaitingItems));
                LogManager.Log(TAG, $"StackTrace: {ex.StackTrace}", nameof(DequeueWaitingItems));
            }
        }

        /// <summary>
        /// Init BI
        /// </summary>
        public static void Init()
        {
            try
            {
                // Fetched only once; later calls reuse the cached instance.
                if (_BITrackingManager is null)
                {
                    _BITrackingManager = BusinessIntelligenceWin32Dispatcher.Context.GetInstance(TrackingManagerID.Service);
                }

                if (_BITrackingManager is null)
                {
                    LogManager.Log(TAG, "[BIManager] Cannot get BI instance!", nameof(Init));
                }
                else
                {
                    // A manager that is already configured is left alone, and both flags keep
                    // their current values.
                    if (_BITrackingManager.IsConfig == false)
                    {
                        // These defaults reach Init if GetSettingReady throws before assigning
                        // them; for example, biServer then stays 0 rather than the 1 that
                        // GetSettingReady normally sets.
                        string devSN = string.Empty;
                        string callerAppVersion = string.Empty;
                        string callerServiceVersion = string.Empty;
                        string osVersion = string.Empty;
                        string currentUiLanguage = string.Empty;
                        string userGeo = string.Empty;
                        int biServer = 0;
                        int timeZone = 1;
                        bool isAutoTimeZone = true;
                        bool isDebug = false;

                        // Fills every setting by reference, including the send flag itself; any
                        // failure inside is logged there and is not seen here.
                        GetSettingReady(
                            ref devSN,
                            ref callerAppVersion,
                            ref callerServiceVersion,
                            ref osVersion,
                            ref currentUiLanguage,
                            ref userGeo,
                            ref biServer,
                            ref timeZone,
                            ref isAutoTimeZone,
                            ref _IsBISendEnableFlag,
                            ref isDebug);

                        // The manager is given this folder as its working location, so the folder
                        // is created before Init runs.
                        if (!Directory.Exists(APP_WIN32_DATA_FOLDER))
                        {
                            Directory.CreateDirectory(APP_WIN32_DATA_FOLDER);
                            LogManager.Log(TAG, $"{APP_WIN32_DATA_FOLDER} folder not exists. Create folder", nameof(Init));
                        }

                        // The return value alone decides _IsBIInitFlag; a false result leaves
                        // sends disabled, and the next DequeueWaitingItems clears any queued
                        // events.
                        _IsBIInitFlag = _BITrackingManager.Init(
                            TRACK_ID,
                            devSN,
                            callerAppVersion,
                            callerServiceVersion,
                            osVersion,
                            currentUiLanguage,
                            APP_WIN32_DATA_FOLDER,
                            biServer,
                            userGeo,
                            timeZone,
                            isAutoTimeZone,
                            isDebug,
                            0);

                        LogManager.Log(TAG, $"[BIManager] Is BI Init? set _IsBIInitFlag to {_IsBIInitFlag}", nameof(Init));
                        LogManager.Log(TAG, $"[BIManager] Is BI SendEnable? set _IsBISendEnableFlag to {_IsBISendEnableFlag}", nameof(Init));
                        LogManager.Log(TAG, $"[BIManager] trackID: {TRACK_ID}", nameof(Init));
                        LogManager.Log(TAG, $"[BIManager] callerAppVersion: {callerAppVersion}", nameof(Init));
                        LogManager.Log(TAG, $"[BIManager] callerServiceVersion: {callerServiceVersion}", nameof(Init));
                        LogManager.Log(TAG, $"[BIManager] osVersion: {osVersion}", nameof(Init));
                        LogManager.Log(TAG, $"[BIManager] currentUiLanguage: {currentUiLanguage}", nameof(Init));
                        LogManager.Log(TAG, $"[BIManager] appWin32DataFolder: {APP_WIN32_DATA_FOLDER}", nameof(Init));
                        LogManager.Log(TAG, $"[BIManager] biServer: {biServer} (0:Unknown 1:WorldWide 2:China)", nameof(Init));
                        LogManager.Log(TAG, $"[BIManager] userGeo: {userGeo}", nameof(Init));
                        LogManager.Log(TAG, $"[BIManager] timeZone: {timeZone} (1:WorldWide, 2:China)", nameof(Init));
                        LogManager.Log(TAG, $"[BIManager] isAutoTimeZone: {isAutoTimeZone}", nameof(Init));
                        LogManager.Log(TAG, $"[BIManager] isDebug: {isDebug}", nameof(Init));
                    }
                    else
                    {
                        LogManager.Log(TAG, "BI was configured. No need to config again.", nameof(Init));
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, $"HResult: 0x{ex.HResult:X8}, Message: {ex.Message}", nameof(Init));
                LogManager.Log(TAG, $"StackTrace: {ex.StackTrace}", nameof(Init));
            }
        }

        public static void InitWebPost(string randomUUID, string deviceModel, int productType, DateTime manufacturingDate, string callerAppName)
        {
            // Does nothing unless Init succeeded; the last two arguments are always passed as the
            // fixed values "n/a" and -1.
            if (_IsBIInitFlag)
            {
                var webPostInit = _BITrackingManager.InitWebPost(randomUUID, deviceModel, productType, manufacturingDate, callerAppName, "n/a", -1);
                LogManager.Log(TAG, "InitWebPost return: " + webPostInit.ToString(), nameof(InitWebPost));
            }
        }

        public static void UnInitWebPost()
        {
            // Guarded the same way as InitWebPost, so it does nothing before a successful Init.
            if (_IsBIInitFlag)
            {
                _BITrackingManager.UnInitWebPost();
            }
        }

        /// <summary>
        /// Send BIEvent but won't record or resend BIEvent if failed
        /// </summary>
        /// <param name="subject">BIManager.Subject</param>
        /// <param name="category">BIManager.Category</param>
        /// <param name="action">BIManager.Action</param>
        /// <param name="page">BIManager.Page</param>
        /// <param name="count">BIManager.Count</param>
        /// <param name="ecid">Error Code</param>
        public static void BISendEventCombo(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, uint count = 1, int ecid = -1)
        {
            // Both flags gate the call; an event sent while either flag is false is dropped
            // without logging or queueing.
            if (_IsBIInitFlag && _IsBISendEnableFlag)
            {
                LogManager.Log(TAG, $"Subject: {subject}, Category: {category}, Action: {action}, Page: {page}, Count: {count}, Ecid : {ecid}", nameof(BISendEventCombo));
                // The awaitable result of the manager's call is not awaited, so this returns
                // without waiting for the send.
                _BITrackingManager.BISendEventCombo(subject, category, action, page, count, ecid);
            }
        }
        /// <summary>
        /// Send BIEvent but won't record or resend BIEvent if failed
        /// </summary>
        /// <param name="subject">BIManager.Subject</param>
        /// <param name="category">BIManager.Category</param>
        /// <param name="action">BIManager.Action</param>
        /// <param name="page">BIManager.Page</param>
        /// <param name="count">BIManager.Count</param>
        /// <param name="ecid">Error Code</param>
        public static async void BISendEventCombo_Async(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, uint count = 1, int ecid = -1)
        {
            // Being async void, this cannot be awaited by callers, and an exception from the
            // awaited send does not reach them.
            if (_IsBIInitFlag && _IsBISendEnableFlag)
            {
                LogManager.Log(TAG, $"Subject: {subject}, Category: {category}, Action: {action}, Page: {page}, Count: {count}, Ecid : {ecid}", nameof(BISendEventCombo_Async));
                await _BITrackingManager.BISendEventCombo(subject, category, action, page, count, ecid);
            }
        }


        /// <summary>
        /// Send BIEvent but won't record or resend BIEvent if failed
        /// </summary>
        /// <param name="subject">BIManager.Subject</param>
        /// <param name="category">BIManager.Category</param>
        /// <param name="action">BIManager.Action</param>
        /// <param name="page">BIManager.Page</param>
        /// <param name="count">BIManager.Count</param>
        /// <param name="ecid">Error Code</param>
        public static void BISendEventNoWaitCombo(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, uint count = 1, int ecid = -1)
        {
            if (_IsBIInitFlag && _IsBISendEnableFlag)
            {
                LogManager.Log(TAG, $"Subject: {subject}, Category: {category}, Action: {action}, Page: {page}, Count: {count}, Ecid : {ecid}", nameof(BISendEventNoWaitCombo));
                _BITrackingManager.BISendEventNoWaitCombo(subject, category, action, page, count, ecid);
            }
        }
        /// <summary>
        /// Send BIEvent but won't record or resend BIEvent if failed
        /// </summary>
        /// <param name="subject">BIManager.Subject</param>
        /// <param name="category">BIManager.Category</param>
        /// <param name="action">BIManager.Action</param>
        /// <param name="page">BIManager.Page</param>
        /// <param name="count">BIManager.Count</param>
        /// <param name="ecid">Error Code</param>
        public static async void BISendEventNoWaitCombo_Async(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, uint count = 1, int ecid = -1)
        {
            // Three outcomes: send when both flags are set, queue when Init has not succeeded yet,
            // or log and drop when Init succeeded but sending is disabled.
            if (_IsBIInitFlag && _IsBISendEnableFlag)
            {
                LogManager.Log(TAG, $"Subject: {subject}, Category: {category}, Action: {action}, Page: {page}, Count: {count}, Ecid: {ecid}", nameof(BISendEventNoWaitCombo_Async));
                await _BITrackingManager.BISendEventNoWaitCombo(subject, category, action, page, count, ecid);
            }
            else
            {
                // An event raised before Init is queued, recreating the queue if it is null; if
                // Init then succeeds with sending enabled, DequeueWaitingItems replays it.
                if (_IsBIInitFlag == false)
                {
                    (_BIDataQueue ?? (_BIDataQueue = new Queue<BIData>())).Enqueue(new BIData()
                    {
                        Subject = subject,
                        Category = category,
                        Action = action,
                        Page = page,
                        Count = count,
                        Ecid = ecid
                    });
                }
                else
                {
                    LogManager.Log(TAG, $"BIManager is init'd. But BI events are not allowed to send. Give up. _IsBIInitFlag: {_IsBIInitFlag}, _IsBISendEnableFlag: {_IsBISendEnableFlag}", nameof(BISendEventNoWaitCombo_Async));
                }
            }
        }

        /// <summary>
        /// IsBISendEnable
        /// </summary>
        /// <returns></returns>
        private static bool IsBISendEnable(ref bool isDebug)
        {
            // Both outputs start false, so a thrown exception reports sending disabled and debug
            // off.
            isDebug = false;
            bool res = false;

            try
            {
                // Stays "0" if the registry read fails, so a missing BITest value leaves debug
                // off.
                string value = "0";

                /* Check registry BIConfig\Musetree\BITest */
                if (RegHelpers.GetValue(Registry.LocalMachine, REG_PATH_BI_TEST, "BITest", ref value) &&
                 value.Equals("1"))
                {
                    LogManager.Log(TAG, "BITest key is enable.", nameof(IsBISendEnable));

                    res = true;
                    isDebug = true;
                }
                // Sending is enabled whenever the read completes without throwing; the BITest
                // value only decides isDebug.
                res = true;
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, $"HResult: 0x{ex.HResult:X8}, Message: {ex.Message}", nameof(IsBISendEnable));
                LogManager.Log(TAG, $"StackTrace: {ex.StackTrace}", nameof(IsBISendEnable));
            }
            return res;
        }

        public static bool GetServiceIsInstalled(string service_name)
        {
            // Matches the service name case-insensitively; the result is true only when the
            // service exists and is Running, so a stopped or paused service returns false just
            // like a missing one.
            var res = Array.Find(ServiceController.GetServices(), s => string.Equals(s.ServiceName, service_name, StringComparison.CurrentCultureIgnoreCase));
            if (res != null)
            {
                if (res.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
                else
                {
                    LogManager.Log(TAG, $"BRIVERIAProArtService is not running", nameof(GetServiceIsInstalled));
                    return false;
                }
            }
            else
            {
                LogManager.Log(TAG, $"BRIVERIAProArtService is not installed", nameof(GetServiceIsInstalled));
                return false;
            }
        }

        /// <summary>
        /// Get Manufacturer from system
        /// </summary>
        /// <returns></returns>
        private static string GetManufacturer()
        {
            // Empty is returned when WMI yields no rows or throws.
            string manufacturer = string.Empty;

            try
            {
                System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_ComputerSystem");
                foreach (System.Management.ManagementBaseObject mo in searcher.Get())
                {
                    // The loop stops at the first non-null value; if every row is null, the null
                    // from the last row is returned instead of the empty default.
                    manufacturer = ((string)mo["Manufacturer"]);
                    if (manufacturer is not null)
                    {
                        LogManager.Log(TAG, $"Get Manufacturer form WMI Win32_ComputerSystem, Manufacturer: {manufacturer}", nameof(GetManufacturer));
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, $"HResult: 0x{ex.HResult:X8}, Message: {ex.Message}", nameof(GetManufacturer));
                LogManager.Log(TAG, $"StackTrace: {ex.StackTrace}", nameof(GetManufacturer));
            }
            return manufacturer;
        }
        /// <summary>
        /// Get ModelName from system
        /// </summary>
        /// <returns></returns>
        private static string GetModelName()
        {
            // Empty is returned when WMI yields no rows or throws.
            string productModel = string.Empty;
            try
            {
                System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_BaseBoard");
                foreach (System.Management.ManagementBaseObject mo in searcher.Get())
                {
                    // The loop stops at the first non-null Product; if every row is null, the
                    // result is null rather than empty.
                    productModel = ((string)mo["Product"]);
                    if (productModel is not null)
                    {
                        LogManager.Log(TAG, $"Get Model Product Name form WMI Win32_BaseBoard, Model name: {productModel}", nameof(GetModelName));
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, $"HResult: 0x{ex.HResult:X8}, Message: {ex.Message}", nameof(GetModelName));
                LogManager.Log(TAG, $"StackTrace: {ex.StackTrace}", nameof(GetModelName));
            }
            return productModel;
        }

        /// <summary>
        /// Collect the settings used to init BI
        /// </summary>
        /// <param name="devSN">DeviceSerialNumber</param>
        /// <param name="callerAppVersion">CallerAppVersion</param>
        /// <param name="callerServiceVersion">CallerServiceVersion</param>
        /// <param name="osVersion">OSVersion</param>
        /// <param name="currentUiLanguage">CurrentUILanguage</param>
        /// <param name="isBISendEnableFlag">BISendEnableFlag</param>
        /// <param name="userGeo">A user's geographical location</param>
        private static void GetSettingReady(
            ref string devSN,
            ref string callerAppVersion,
            ref string callerServiceVersion,
            ref string osVersion,
            ref string currentUiLanguage,
            ref string userGeo,
            ref int biServer,
            ref int timeZone,
            ref bool isAutoTimeZone,
            ref bool isBISendEnableFlag,
            ref bool isDebug)
        {
            try
            {
                // A single helper instance supplies both the BIOS serial number and the OS
                // version.
                BIUtilityHelper helper = new BIUtilityHelper();
                devSN = helper.QueryBIOSSerialNumber(); // Device serial number

                // Reports the version of the assembly this code lives in, as a dotted string.
                callerAppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

                /* Check registry AIFrameworkService */
                if (!RegHelpers.GetValue(Registry.LocalMachine, REG_PATH_SERVICE, "DisplayVersion", ref callerServiceVersion))
                {
                    // The failure is only logged; the remaining settings are still collected and
                    // Init still proceeds.
                    LogManager.Log(TAG, "Cannot get callerServiceVersion value from the registry. Exit BI init.", nameof(GetSettingReady));
                }

                osVersion = helper.GetWinVersion(); // OS version

                // Reads the calling thread's UI culture, so the reported language depends on which
                // thread runs Init.
                var currentUiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                string uiLanguage = currentUiCulture.TwoLetterISOLanguageName;
                // Chinese keeps the full culture name so its variants stay apart: zh-TW stays
                // zh-TW, while en-US is reduced to en.
                if (uiLanguage.Equals("zh"))
                {
                    uiLanguage = currentUiCulture.ToString();
                }
                currentUiLanguage = uiLanguage;

                /* Check registry Geo */
                if (!RegHelpers.GetValue(Registry.CurrentUser, REG_PATH_GEO, "Name", ref userGeo))
                {
                    // The failure is only logged as well; Init goes on with whatever userGeo holds
                    // after the read.
                    LogManager.Log(TAG, "Cannot get Geo value from the registry. Exit BI init.", nameof(GetSettingReady));
                }

                // Server and time zone are always set to 1 here; SetWebApiRegion can later switch
                // the server to 2.
                biServer = 1;
                timeZone = 1;
                isAutoTimeZone = true;
                // Assigned last, so an exception in any earlier step leaves the send flag
                // unchanged, which is false on the first Init.
                isBISendEnableFlag = IsBISendEnable(ref isDebug);
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, $"HResult: 0x{ex.HResult:X8}, Message: {ex.Message}", nameof(GetSettingReady));
                LogManager.Log(TAG, $"StackTrace: {ex.StackTrace}", nameof(GetSettingReady));
            }
        }

        internal static void SetLanguageCode(string twoLetterLanguageCode)
        {
            if (_BITrackingManager is not null)
            {
                // Applied through the dispatcher context rather than the instance; the null check
                // only confirms that Init has already fetched the manager.
                BusinessIntelligenceWin32Dispatcher.Context.SetUserConfig(ConfigType.Language, twoLetterLanguageCode);
                LogManager.Log(TAG, $"languageCode: {twoLetterLanguageCode}", nameof(SetLanguageCode));
            }
            else
            {
                LogManager.Log(TAG, $"_BITrackingManager is null. Cannot change languageCode: {twoLetterLanguageCode}", nameof(SetLanguageCode));
            }
        }

        internal static void SetWebApiRegion(bool isWebApiRegionCN, string webApiRegion)
        {
            if (_BITrackingManager is not null)
            {
                // Maps the flag to the server code used in Init: true gives 2 and false gives 1;
                // the region string is only logged.
                _BITrackingManager.BIServer = isWebApiRegionCN ? 2 : 1;   //1 WW, 2 CN

                LogManager.Log(TAG, $"BIServer: {_BITrackingManager.BIServer} (0:Unknown 1:WorldWide 2:China)", nameof(SetWebApiRegion));
            }
            else
            {
                LogManager.Log(TAG, $"_BITrackingManager is null. Cannot change to webApiRegion: {webApiRegion}", nameof(SetWebApiRegion));
            }
        }
    }
}
