/*
 * Installs, detects and launches a single Microsoft Store package, and reports progress to the UI.
 * DownloadStoreVersionAsync gets a free entitlement, starts the Store install and stores the
 * resulting AppInstallItem in _installItem. It then both polls that item and listens to its
 * StatusChanged and Completed events; every path passes status text and a progress value through
 * OnInstallationStatusChanged into the InstallationStatusChanged event. CancelInstallation acts on
 * the same stored item, so it only has an effect once an item exists. IsPackageInstalled and
 * GetUWPVersion query installed packages through kernel32 package APIs with a size-query-then-fill
 * call pattern, and IsConnectedToInternet asks a COM network list object for connectivity.
 */
using TelroLia.Managers;
using TelroLia.Manager.StoreAPI.DownloadInstallManager;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Windows.ApplicationModel.Store.Preview.InstallControl;
using static TelroLia.GlobalVariable;
using static TelroLia.Managers.LogManager;
using Application = System.Windows.Application;

namespace TelroLia
{
    /// <summary>
    /// Instance members share _installItem and the status event, so one instance follows one
    /// install at a time; GetUWPVersion and IsConnectedToInternet are static and need no instance.
    /// </summary>
    public class InstallManager
    {
        /// <summary>
        /// Log tag built from the global prefix plus the class name, passed as the first argument
        /// of every Log call here.
        /// </summary>
        public static readonly string TAG = GlobalVariable.TAG + nameof(InstallManager);

        /// <summary>
        /// Raised both from the thread running DownloadStoreVersionAsync and from the install
        /// item's event callbacks, so subscribers can be called from different threads.
        /// </summary>
        public event EventHandler<InstallationStatusEventArgs> InstallationStatusChanged;

        /// <summary>
        /// Values must match the native architecture codes, because processorArchitecture is filled
        /// by marshalling native memory; renumbering them would misread that field.
        /// </summary>
        public enum APPX_PACKAGE_ARCHITECTURE
        {
            APPX_PACKAGE_ARCHITECTURE_X86 = 0,
            APPX_PACKAGE_ARCHITECTURE_ARM = 5,
            APPX_PACKAGE_ARCHITECTURE_X64 = 9,
            APPX_PACKAGE_ARCHITECTURE_NEUTRAL = 11,
            APPX_PACKAGE_ARCHITECTURE_ARM64 = 12,
        }

        /// <summary>
        /// Version and Parts overlay the same 8 bytes, so writing one changes the other. On
        /// little-endian Windows, Version 0x0001000200030004 gives Major 1, Minor 2, Build 3 and
        /// Revision 4, since Revision occupies the lowest 16 bits.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct PACKAGE_VERSION
        {
            [FieldOffset(0)]
            public ulong Version;
            [FieldOffset(0)]
            public DUMMYSTRUCTNAME Parts;

            public PACKAGE_VERSION(ulong version, DUMMYSTRUCTNAME parts)
            {
                Version = version;
                Parts = parts;
            }

            /// <summary>
            /// Field order must stay Revision, Build, Minor, Major so the four ushorts land at byte
            /// offsets 0, 2, 4 and 6 of Version.
            /// </summary>
            public struct DUMMYSTRUCTNAME
            {
                public ushort Revision;
                public ushort Build;
                public ushort Minor;
                public ushort Major;

                public DUMMYSTRUCTNAME(ushort revision, ushort build, ushort minor, ushort major)
                {
                    Revision = revision;
                    Build = build;
                    Minor = minor;
                    Major = major;
                }
            }
        }

        /// <summary>
        /// Sequential Unicode layout lets Marshal.PtrToStructure read the package id that
        /// PackageIdFromFullName writes; field order and types must match the native structure,
        /// with each string read from a wide-string pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PACKAGE_ID
        {
            public UInt32 reserved;
            public APPX_PACKAGE_ARCHITECTURE processorArchitecture;
            public PACKAGE_VERSION version;
            public string name;
            public string publisher;
            public string resourceId;
            public string publisherId;

            public PACKAGE_ID(uint reserved, APPX_PACKAGE_ARCHITECTURE processorArchitecture, PACKAGE_VERSION version, string name, string publisher, string resourceId, string publisherId)
            {
                this.reserved = reserved;
                this.processorArchitecture = processorArchitecture;
                this.version = version;
                this.name = name;
                this.publisher = publisher;
                this.resourceId = resourceId;
                this.publisherId = publisherId;
            }

            /// <summary>
            /// Formats only the version, as Major.Minor.Build.Revision; the default value
            /// GetUWPVersion returns on failure prints 0.0.0.0.
            /// </summary>
            public override string ToString()
            {
                return $"{version.Parts.Major}.{version.Parts.Minor}.{version.Parts.Build}.{version.Parts.Revision}";
            }
        }

        /// <summary>
        /// Called first with a null array and zero sizes to learn how many full names exist (count)
        /// and the buffer size they need (bufferLength), then again with buffers of those sizes.
        /// SizeParamIndex 1 takes the array length from count. Callers here ignore the returned
        /// code.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern Int64 GetPackagesByPackageFamily(string packageFamilyName, ref uint count,
            [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)]
            string[] packageFullNames,
            ref uint bufferLength, IntPtr buffer);

        /// <summary>
        /// Same two-step pattern: a call with zero bufferLength and no buffer reports the byte size
        /// needed, and a second call fills a buffer of that size with a package id structure.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "PackageIdFromFullName", ExactSpelling = true)]
        public static extern Int64 PackageIdFromFullName([MarshalAs(UnmanagedType.LPWStr)] string packageFullName, UInt32 flags, ref UInt32 bufferLength, IntPtr buffer);

        /// <summary>
        /// Package family name shared by IsPackageInstalled and LaunchApp; GetUWPVersion takes its
        /// family name as an argument instead.
        /// </summary>
        private string _packageFamilyName = "B9ECED6F.MuseTree_qmba6cd70vzyy";
        /// <summary>
        /// Store product id used for both entitlement requests and for StartProductInstallAsync.
        /// </summary>
        private string _productId = "9MV262L5J3J7";
        /// <summary>
        /// Passed as the display name argument of StartProductInstallAsync.
        /// </summary>
        private string _applicationName = "MuseTree";

        /// <summary>
        /// Set only after StartProductInstallAsync returns an item and stays null before then,
        /// which makes CancelInstallation do nothing.
        /// </summary>
        private AppInstallItem _installItem;
        public const uint PACKAGE_INFORMATION_BASIC = 0;
        public StoreInstallResult InstallResult;

        /// <summary>
        /// Makes only the size query: count becomes nonzero when any package of the family is
        /// found, so no buffer is ever allocated. A count of zero or an exception yields false.
        /// </summary>
        public bool IsPackageInstalled()
        {
            try
            {
                uint count = 0;
                uint bufferLength = 0;

                GetPackagesByPackageFamily(_packageFamilyName, ref count,
                    null, ref bufferLength, IntPtr.Zero); // Get buffer length

                if (count != 0)
                {
                    return true;
                }

            }
            catch (Exception e)
            {
                Log(TAG, "-- Exception --" +
                    ", Message : " + e.Message +
                    ", StackTrace : " + e.StackTrace,
                    nameof(IsPackageInstalled));
            }
            return false;
        }

        /// <summary>
        /// Returns Completed or Canceled from the final install state, and Failed for a failed
        /// entitlement, a missing install item, an Error state or any exception.
        /// </summary>
        public async Task<StoreInstallResult> DownloadStoreVersionAsync()
        {
            try
            {
                var appInstallManager = new AppInstallManager();
                GetEntitlementResult entitlement = await appInstallManager.GetFreeUserEntitlementAsync(_productId, String.Empty, String.Empty);
                // A NoStoreAccount result falls back to a device entitlement; any other
                // non-success status, including one from that fallback, goes straight to Failed.
                if (entitlement.Status == GetEntitlementStatus.NoStoreAccount)
                {
                    entitlement = await appInstallManager.GetFreeDeviceEntitlementAsync(_productId, "", "");

                }

                if (entitlement.Status != GetEntitlementStatus.Succeeded)
                {
                    Log(TAG, $"entitlement.Status: {entitlement.Status}", nameof(DownloadStoreVersionAsync));
                    return StoreInstallResult.Failed;
                }


                // LaunchAfterInstall follows the main window's setting, and the completion toast
                // is shown without a popup.
                var startOptions = new AppInstallOptions
                {
                    LaunchAfterInstall = MainWindow.AppWindow.IsLaunchAfterInstall,
                    CompletedInstallToastNotificationMode = AppInstallationToastNotificationMode.ToastWithoutPopup
                };
                var items = await appInstallManager.StartProductInstallAsync(_productId, string.Empty, _applicationName, string.Empty, startOptions);
                // Only the first returned item is tracked; a null item means nothing was started,
                // which returns Failed.
                var firstItem = items.FirstOrDefault();

                if (firstItem == null)
                {
                    Log(TAG, "firstItem == null", nameof(DownloadStoreVersionAsync));
                    return StoreInstallResult.Failed;
                }

                // Stored before the wait below, so CancelInstallation can reach the item while
                // this method is still polling.
                _installItem = firstItem;
                _installItem.StatusChanged += StoreInstallation_StatusChanged;
                _installItem.Completed += StoreInstallation_Completed;

                // Initial notification at 0 percent, sent before any item event is handled.
                OnInstallationStatusChanged(new InstallationStatusEventArgs(LanguageMgr.GetString("Lan0013_Installing"), 0));

                // Polls the item once per second until it reports Completed, Canceled or Error.
                var status = _installItem.GetCurrentStatus();
                while (status.InstallState != AppInstallState.Completed && status.InstallState != AppInstallState.Canceled && status.InstallState != AppInstallState.Error)
                {
                    // Thread.Sleep holds the calling thread between checks, while the
                    // StatusChanged handler keeps reporting progress from the item's events.
                    Thread.Sleep(1000);
                    status = _installItem.GetCurrentStatus();
                }

                // A Completed install sends a 100 percent notification here as well as from
                // StoreInstallation_Completed and StoreInstallation_StatusChanged, so subscribers
                // can receive it more than once.
                if (status.InstallState == AppInstallState.Completed)
                {
                    OnInstallationStatusChanged(new InstallationStatusEventArgs(LanguageMgr.GetString("Lan0009_InstallComplete"), 100));
                }
                else if (status.InstallState == AppInstallState.Canceled)
                {
                    Log(TAG, $"Status: {status.InstallState}", nameof(DownloadStoreVersionAsync));
                    OnInstallationStatusChanged(new InstallationStatusEventArgs(LanguageMgr.GetString("Lan0001_Cancel"), 0));
                    return StoreInstallResult.Canceled;
                }
                else if (status.InstallState == AppInstallState.Error)
                {
                    // Returns without a notification; the error code is logged only by
                    // StoreInstallation_StatusChanged.
                    return StoreInstallResult.Failed;
                }

                return StoreInstallResult.Completed;
            }
            catch (Exception e)
            {
                Log(TAG, "-- Exception --" +
                ", Message : " + e.Message +
                ", StackTrace : " + e.StackTrace,
                nameof(DownloadStoreVersionAsync));
            }
            // Reached only after an exception has been logged.
            return StoreInstallResult.Failed;
        }

        /// <summary>
        /// Returns as soon as explorer.exe is started; whether the app actually opens is not
        /// checked, and only exceptions from Process.Start are logged.
        /// </summary>
        public void LaunchApp()
        {
            try
            {
                Log(TAG, $"Do {nameof(LaunchApp)}");
                // Starts the app through its AppsFolder entry, which is the package family name,
                // then "!", then the application id.
                Process.Start("explorer.exe", $"shell:AppsFolder\\{_packageFamilyName}!BriveriaMuse");
            }
            catch (Exception e)
            {
                Log(TAG, "-- Exception --" +
                ", Message : " + e.Message +
                ", StackTrace : " + e.StackTrace,
                nameof(LaunchApp));
            }
        }

        /// <summary>
        /// Does nothing while no install item exists. Once cancelled, a Canceled state ends the
        /// polling loop in DownloadStoreVersionAsync, which then returns Canceled.
        /// </summary>
        public void CancelInstallation()
        {
            try
            {
                _installItem?.Cancel();
            }
            catch (Exception e)
            {
                Log(TAG, "-- Exception --" +
                ", Message : " + e.Message +
                ", StackTrace : " + e.StackTrace,
                nameof(CancelInstallation));
            }
        }

        /// <summary>
        /// Sends a fixed English text with progress 100, unlike the localized texts used by the
        /// other notifications.
        /// </summary>
        private void StoreInstallation_Completed(AppInstallItem sender, object args)
        {
            try
            {
                OnInstallationStatusChanged(new InstallationStatusEventArgs("Installation completed.", 100));
            }
            catch (Exception e)
            {
                Log(TAG, "-- Exception --" +
                ", Message : " + e.Message +
                ", StackTrace : " + e.StackTrace,
                nameof(StoreInstallation_Completed));
            }
        }



        /// <summary>
        /// Maps each install state to localized text and forwards it with the item's
        /// PercentComplete. Error and unrecognized states leave the text empty, so they are only
        /// logged and no event is raised.
        /// </summary>
        private void StoreInstallation_StatusChanged(AppInstallItem sender, object args)
        {
            try
            {
                var status = sender.GetCurrentStatus();
                var statusText = string.Empty;

                Log(TAG, $"status: {status.InstallState}", nameof(StoreInstallation_StatusChanged));
                switch (status.InstallState)
                {
                    case AppInstallState.Pending:
                        statusText = LanguageMgr.GetString("Lan0013_Installing");
                        break;
                    case AppInstallState.Installing:
                        statusText = LanguageMgr.GetString("Lan0013_Installing");
                        break;
                    case AppInstallState.Downloading:
                        // Only Downloading adds the percentage to the text, e.g. PercentComplete
                        // 42 gives the installing text followed by " 42%".
                        statusText = $"{LanguageMgr.GetString("Lan0013_Installing")} {status.PercentComplete}%";
                        Log(TAG, $"Download progress: {status.PercentComplete}%", nameof(StoreInstallation_StatusChanged));
                        break;
                    case AppInstallState.Completed:
                        statusText = LanguageMgr.GetString("Lan0009_InstallComplete");
                        break;
                    case AppInstallState.Starting:
                        statusText = LanguageMgr.GetString("Lan0013_Installing");
                        break;
                    case AppInstallState.Canceled:
                        statusText = LanguageMgr.GetString("Lan0001_Cancel");
                        break;
                    case AppInstallState.Error:
                        Log(TAG, "AppInstallState.Error " + status.ErrorCode.Message, nameof(StoreInstallation_StatusChanged));
                        break;
                    default:
                        Log(TAG, $"AppInstallState Unknown {status.InstallState}", nameof(StoreInstallation_StatusChanged));
                        break;
                }

                // Empty text marks the Error and unknown cases, which raise no event.
                if (!string.IsNullOrEmpty(statusText))
                {
                    OnInstallationStatusChanged(new InstallationStatusEventArgs(statusText, status.PercentComplete));
                }
            }
            catch (Exception e)
            {
                Log(TAG, "-- Exception --" +
                ", Message : " + e.Message +
                ", StackTrace : " + e.StackTrace,
                nameof(StoreInstallation_StatusChanged));
            }
        }

        /// <summary>
        /// Catches exceptions thrown by subscribers so they never escape into
        /// DownloadStoreVersionAsync or the item's event callbacks. The null-conditional call reads
        /// the handler list once, so an unsubscribe at the same moment cannot cause a null
        /// reference.
        /// </summary>
        private void OnInstallationStatusChanged(InstallationStatusEventArgs e)
        {
            try
            {
                InstallationStatusChanged?.Invoke(this, e);
            }
            catch (Exception error)
            {
                Log(TAG, "-- Exception --" +
                    ", Message : " + error.Message +
                    ", StackTrace : " + error.StackTrace,
                    nameof(OnInstallationStatusChanged));
            }
        }



        public static PACKAGE_ID GetUWPVersion(string packageFamilyName)
        {
            PACKAGE_VERSION v = new PACKAGE_VERSION();
            PACKAGE_ID pid = new PACKAGE_ID(0, APPX_PACKAGE_ARCHITECTURE.APPX_PACKAGE_ARCHITECTURE_X86, v, "", "", "", "");

            try
            {
                uint count = 0;
                uint bufferLength = 0;
                IntPtr buffer = IntPtr.Zero;
                IntPtr packageFullNames = IntPtr.Zero;

                GetPackagesByPackageFamily(packageFamilyName, ref count,
                    null, ref bufferLength, IntPtr.Zero); // Get buffer length

                if (count > 0)
                {
                    string[] packageFullNameArray = new string[count];
                    // Sized from bufferLength reported by the first call, then filled by the
                    // second call together with the marshalled name array.
                    packageFullNames = Marshal.AllocHGlobal((Int32)bufferLength);

                    GetPackagesByPackageFamily(packageFamilyName, ref count,
                        packageFullNameArray, ref bufferLength, packageFullNames);

                    UInt32 flags = PACKAGE_INFORMATION_BASIC;
                    // Only the first full name is used when the family has several packages.
                    var packageFullName = packageFullNameArray[0];
                    UInt32 bufferLength2 = 0;

                    PackageIdFromFullName(packageFullName, flags, ref bufferLength2, IntPtr.Zero); // Get buffer length

                    if (bufferLength2 > 0)
                    {
                        buffer = Marshal.AllocHGlobal((int)bufferLength2);
                        PackageIdFromFullName(packageFullName, flags, ref bufferLength2, buffer);
                        // Reads the structure out of the filled buffer before that buffer is freed
                        // on the next line.
                        pid = (PACKAGE_ID)Marshal.PtrToStructure(buffer, typeof(PACKAGE_ID));
                        Marshal.FreeHGlobal(buffer);
                    }

                    // Freed only inside the count > 0 branch, the only place it is allocated.
                    Marshal.FreeHGlobal(packageFullNames);
                }

            }
            catch (Exception e)
            {
                Log(TAG, "-- Exception --" +
                    ", Message : " + e.Message +
                    ", StackTrace : " + e.StackTrace,
                    nameof(GetUWPVersion));
            }

            return pid;
        }

        /// <summary>
        /// The result comes only from the IsConnectedToInternet property; the connectivity flags
        /// read afterwards are logged but never change the returned value. Any exception, including
        /// failure to create the COM object, returns false.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            bool bRet = false;

            try
            {
                // Creates the COM class with this CLSID and casts it to the interop
                // NetworkListManager type; a failed creation or cast throws and is logged by the
                // catch.
                var networkListManager = (NETWORKLIST.NetworkListManager)Activator.CreateInstance(
                    Marshal.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));

                /* INetworkListManager::IsConnectedToInternet 
                 * This method indicates that at least one of the computer's network
                 * connections is connected to the public Internet.
                 * http://msdn.microsoft.com/en-us/library/windows/desktop/aa370791%28v=vs.85%29.aspx
                 * [retval][out] VARIANT_BOOL *pbIsConnected
                 * A pointer to a Boolean value. If a connection to the public Internet
                 * exists, the value is VARIANT_TRUE. If no connection exists, the value is
                 * VARIANT_FALSE.
                 */
                bRet = networkListManager.IsConnectedToInternet;

                /* INetworkListManager::GetConnectivity
                 * Gets a bitmask of the computer's current connectivity state.
                 * https://msdn.microsoft.com/en-us/library/windows/desktop/aa370792.aspx
                 * [retval][out] NLM_CONNECTIVITY *pFlags
                 */
                bool isConnected = false;
                // isConnected records whether any of the listed flags is set, and is used only to
                // decide the disconnected logging at the end.
                NETWORKLIST.NLM_CONNECTIVITY flags = networkListManager.GetConnectivity();
                // Logs the raw bitmask in hex before each set flag is logged by name below.
                LogManager.Log(TAG, $"Return code: 0x{((int)flags):X2}", nameof(IsConnectedToInternet));
                /* NLM_CONNECTIVITY::NLM_CONNECTIVITY_IPV4_NOTRAFFIC
                 * The computer is connected to one or more networks 
                 * but it has not sent or received any traffic over IPv4. 
                 * There are no Internet capabilities. 
                 */
                if (flags.HasFlag(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_NOTRAFFIC))
                {
                    isConnected = true;
                    LogManager.Log(TAG, string.Format(" 0x{0:X2} (NLM_CONNECTIVITY_IPV4_NOTRAFFIC)", (int)NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_NOTRAFFIC), nameof(IsConnectedToInternet));
                }

                /* NLM_CONNECTIVITY::NLM_CONNECTIVITY_IPV6_NOTRAFFIC
                 * The computer is connected to one or more networks 
                 * but it has not sent or received any traffic over IPv6. 
                 * There are no Internet capabilities. 
                 */
                if (flags.HasFlag(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_NOTRAFFIC))
                {
                    isConnected = true;
                    LogManager.Log(TAG, string.Format(" 0x{0:X2} (NLM_CONNECTIVITY_IPV6_NOTRAFFIC)", (int)NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_NOTRAFFIC), nameof(IsConnectedToInternet));
                }

                /* NLM_CONNECTIVITY::NLM_CONNECTIVITY_IPV4_SUBNET
                 * The computer is connected to a local network over IPv4. 
                 * The connection was found by detecting the local gateway 
                 * or an endpoint on the subnet. 
                 * Otherwise, the NLM_CONNECTIVITY_IPV4_LOCALNETWORK flag is used. 
                 */
                if (flags.HasFlag(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_SUBNET))
                {
                    isConnected = true;
                    LogManager.Log(TAG, string.Format(" 0x{0:X2} (NLM_CONNECTIVITY_IPV4_SUBNET)", (int)NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_SUBNET), nameof(IsConnectedToInternet));
                }

                /* NLM_CONNECTIVITY::NLM_CONNECTIVITY_IPV4_LOCALNETWORK
                 * The computer is connected to a local network over IPv4. 
                 * The connection was found by detecting only that a network card is 
                 * connected to a local network. No local gateway or local endpoint 
                 * on the subnet was detected using current prefixes. 
                 * Otherwise, the NLM_CONNECTIVITY_IPV4_SUBNET flag is used. 
                 */
                if (flags.HasFlag(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_LOCALNETWORK))
                {
                    isConnected = true;
                    LogManager.Log(TAG, string.Format(" 0x{0:X2} (NLM_CONNECTIVITY_IPV4_LOCALNETWORK)", (int)NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_LOCALNETWORK), nameof(IsConnectedToInternet));
                }


                /* NLM_CONNECTIVITY::NLM_CONNECTIVITY_IPV4_INTERNET
                 * The computer is connected to the Internet over IPv4. 
                 * The connection was found by detecting an endpoint on the public Internet,
                 * a site identified as an endpoint on the public Internet 
                 * by a network administrator, or by a Network Location Server instance. 
                 */
                if (flags.HasFlag(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET))
                {
                    isConnected = true;
                    LogManager.Log(TAG, string.Format(" 0x{0:X2} (NLM_CONNECTIVITY_IPV4_INTERNET)", (int)NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET), nameof(IsConnectedToInternet));
                }

                /* NLM_CONNECTIVITY::NLM_CONNECTIVITY_IPV6_SUBNET
                 * The computer is connected to a local network over IPv6. 
                 * The connection was found by detecting a local gateway 
                 * or an endpoint on the subnet. 
                 * Otherwise, the NLM_CONNECTIVITY_IPV6_LOCALNETWORK flag is used. 
                 */
                if (flags.HasFlag(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_SUBNET))
                {
                    isConnected = true;
                    LogManager.Log(TAG, string.Format(" 0x{0:X2} (NLM_CONNECTIVITY_IPV6_SUBNET)", (int)NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_SUBNET), nameof(IsConnectedToInternet));
                }

                /* NLM_CONNECTIVITY::NLM_CONNECTIVITY_IPV6_LOCALNETWORK
                 * The computer is connected to a local network over IPv6. 
                 * The connection was found by detecting that a network card is 
                 * connected to a local network. No local gateway or local endpoint 
                 * on the subnet was detected using current prefixes. 
                 * Otherwise, the NLM_CONNECTIVITY_IPV6_SUBNET flag is used. 
                 */
                if (flags.HasFlag(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_LOCALNETWORK))
                {
                    isConnected = true;
                    LogManager.Log(TAG, string.Format(" 0x{0:X2} (NLM_CONNECTIVITY_IPV6_LOCALNETWORK)", (int)NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_LOCALNETWORK), nameof(IsConnectedToInternet));
                }


                /* NLM_CONNECTIVITY::NLM_CONNECTIVITY_IPV6_INTERNET
                 * The computer is connected to the Internet over IPv6. 
                 * The connection was found by detecting an endpoint on the public Internet,
                 * a site identified as an endpoint on the public Internet 
                 * by a network administrator, or by a Network Location Server instance. 
                 */
                if (flags.HasFlag(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET))
                {
                    isConnected = true;
                    LogManager.Log(TAG, string.Format(" 0x{0:X2} (NLM_CONNECTIVITY_IPV6_INTERNET)", (int)NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET), nameof(IsConnectedToInternet));
                }

                // NLM_CONNECTIVITY::NLM_CONNECTIVITY_DISCONNECTED
                // The computer is not connected to a network of any type. 
                if (!isConnected)
                {
                    if ((NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_DISCONNECTED & flags) == 0)
                    {
                        LogManager.Log(TAG, string.Format(" 0x{0:X2} (NLM_CONNECTIVITY_DISCONNECTED)", (int)NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_DISCONNECTED), nameof(IsConnectedToInternet));
                    }
                }
            }
            catch (Exception e)
            {
                // Logs the HRESULT as eight hex digits, which identifies COM errors raised by the
                // creation or by the calls above.
                LogManager.Log(TAG, $"HResult: 0x{e.HResult:X8}, Message: {e.Message}", nameof(IsConnectedToInternet));
                LogManager.Log(TAG, $"StackTrace: {e.StackTrace}", nameof(IsConnectedToInternet));
            }

            // The same bRet is logged and returned, so the log always shows the value callers
            // receive.
            LogManager.Log(TAG, $"IsConnectedToInternet: {bRet}", nameof(IsConnectedToInternet));
            return bRet;
        }
    }

    /// <summary>
    /// Carries one notification: display text and a progress value, which in this file is 0, 100 or
    /// the item's PercentComplete.
    /// </summary>
    public class InstallationStatusEventArgs : EventArgs
    {
        public string StatusText { get; }
        public double Progress { get; }

        public InstallationStatusEventArgs(string statusText, double progress)
        {
            StatusText = statusText;
            Progress = progress;
        }
    }
}
