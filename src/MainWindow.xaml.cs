/*
 * Drives a single-window installer: the constructor prepares the local data folder, theme
 * tracking, architecture detection and the install manager, then shows a modal welcome page and
 * shuts down unless it is accepted. On load, the window either finds the package already installed
 * or, on a worker task, waits for internet access, runs a chain of hardware checks and posts the
 * outcome back to the UI thread. Every screen change goes through the CurCheckStatus setter, which
 * calls CheckStatusChanged to rewrite the text and buttons, so that property must be set on the UI
 * thread. The Agree button then launches the app or starts a download whose progress and result
 * are marshalled back through the dispatcher. Closing the window uploads collected BI data before
 * exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TelroLia.CommonControls.Dialog;
using TelroLia.Managers;
using BusinessIntelligenceCollection.Collection;
using Newtonsoft.Json;
using System.Windows.Documents;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using TelroLia.Utils;
using TelroLia.Manager.StoreAPI.DownloadInstallManager;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using TelroLia.Pages;
using TelroLia.Manager;
using static TelroLia.Manager.HardwareCheck;

namespace TelroLia
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static handle to the most recently constructed window, assigned in the constructor so
        /// other code can reach it.
        /// </summary>
        public static MainWindow AppWindow;
        /// <summary>
        /// Log tag: the global tag prefix followed by this class name.
        /// </summary>
        public static readonly string TAG = GlobalVariable.TAG + nameof(MainWindow);
        InstallManager _installManager;
        /// <summary>
        /// Backing field for CurCheckStatus; writing it directly would skip the screen refresh.
        /// </summary>
        private CheckStatus _checkStatus;
        /// <summary>
        /// Setting this redraws the window through CheckStatusChanged, even when the value is
        /// unchanged, so it must be set on the UI thread; worker code posts through the dispatcher
        /// before assigning it.
        /// </summary>
        public CheckStatus CurCheckStatus
        {
            get { return _checkStatus; }
            set
            {
                _checkStatus = value;
                CheckStatusChanged(_checkStatus);
            }
        }
        /// <summary>
        /// Result of GetIsHWCompetible. It stays None until the worker check in StartToCheck has
        /// run, and CheckStatusChanged reads it to choose the incompatibility text.
        /// </summary>
        public HardwareStatus HardwareStatus = HardwareStatus.None;
        /// <summary>
        /// Reported as an integer by WriteDeviceCategoryBI when the user agrees to install.
        /// </summary>
        public DeviceCategory DeviceCategory = DeviceCategory.None;
        /// <summary>
        /// Mirrors the launch check box; when true, reaching InstallComplete queues an application
        /// shutdown.
        /// </summary>
        public bool IsLaunchAfterInstall = false;
        /// <summary>
        /// Guards BIManager initialisation in Window_Loaded so a repeated Loaded event does not
        /// initialise it twice.
        /// </summary>
        bool isOnceBIInit = false;

        /// <summary>
        /// Detected once in the constructor. GetIsHWCompetible branches on it, so it must be set
        /// before StartToCheck runs.
        /// </summary>
        public MachineArchitecture MachineArchitecture;

        public MainWindow()
        {
            InitializeComponent();
            try
            {
                AppWindow = this;

                // The local data folder is created if missing; CreateDirectory also builds any
                // missing parent folders.
                if (!Directory.Exists(GlobalVariable.LocalDataPath))
                {
                    Directory.CreateDirectory(GlobalVariable.LocalDataPath);
                    LogManager.Log(TAG, "Create Directory: " + GlobalVariable.LocalDataPath);
                }
                else
                {
                    LogManager.Log(TAG, "Directory Exist: " + GlobalVariable.LocalDataPath);
                }

                // The theme follows the registry light-theme check.
                GlobalVariable.DisplayTheme = UtilFunctions.IsRegLightTheme() ? DisplayTheme.Light : DisplayTheme.Dark;
                // Attached here so SystemEvents_UserPreferenceChanged can follow later light/dark
                // switches after the initial read above.
                Microsoft.Win32.SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;

                MachineArchitecture = HardwareCheck.GetNativeArchitecture();
                LogManager.Log(TAG, $"============Machine Architecture: {MachineArchitecture}============");

                // The status handler is attached before any download, so progress events raised
                // during DownloadStoreVersionAsync reach OnInstallationStatusChanged.
                _installManager = new InstallManager();
                _installManager.InstallationStatusChanged += OnInstallationStatusChanged;

                WelcomePageWindow welcomePageWindow = new WelcomePageWindow();
                // ShowDialog blocks the constructor until the welcome window closes. DialogResult
                // is a nullable bool, so both false and null (closed without a result) lead to
                // shutdown.
                welcomePageWindow.ShowDialog();
                if (welcomePageWindow.DialogResult != true)
                {
                    Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                // Any failure here is only logged, so the window still finishes constructing.
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Applies the current theme at once; the subscription on the next line handles
                // changes after load.
                Theme_Change(this, null);
                GlobalVariable.ThemeChange += Theme_Change;

                // Starts the install check as soon as the window is shown; the slow part runs on a
                // worker task.
                StartToCheck();

                // Do BI Initial Only Once
                if (!isOnceBIInit)
                {
                    isOnceBIInit = true;

                    BIManager.Init();
                    BIManager.DequeueWaitingItems();
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        #region Lightdark theme

        /// <summary>
        /// Shared handler for the global ThemeChange event and the first call from Window_Loaded;
        /// the restyling itself is delegated to ThemeChangeUtil.
        /// </summary>
        private void Theme_Change(object sender, EventArgs e)
        {
            try
            {
                UtilFunctions.ThemeChangeUtil(this);
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Follows Windows' light/dark setting: when it has changed, ThemeChange is raised on the UI
        /// thread so every open window takes it.
        /// </summary>
        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            try
            {
                // UserPreferenceChanged fires for many kinds of setting, so the theme is re-read
                // and compared, and ThemeChange is raised only when light/dark actually flipped.
                int displayTheme = UtilFunctions.IsRegLightTheme() ? DisplayTheme.Light : DisplayTheme.Dark;
                if (displayTheme != GlobalVariable.DisplayTheme)
                {
                    GlobalVariable.DisplayTheme = displayTheme;
                    Dispatcher.BeginInvoke(new Action(() => GlobalVariable.ThemeChange?.Invoke(this, EventArgs.Empty)));
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        #endregion

        /// <summary>
        /// Uploads collected BI data and is called from Window_Closing on a worker task. It only
        /// logs and returns when there is no internet or the BI database file is absent.
        /// </summary>
        private void SendBI()
        {
            try
            {
                if (InstallManager.IsConnectedToInternet())
                {
                    if (File.Exists(BIManager.BIDB_FILE_PATH))
                    {
                        #region wait bi data dir unused
                        // Waits for the BI database file to be released: at most three checks with
                        // 50 ms sleeps, logging any process holding it. Example: locked on two
                        // checks and then free leaves retryTimes at 1, so the log below reports 2.
                        int retryTimes = 3;
                        while (UtilFunctions.IsFileLocked(BIManager.BIDB_FILE_PATH) && retryTimes > 0)
                        {
                            List<Process> lockingProcesses = FileUtil.WhoIsLocking(BIManager.BIDB_FILE_PATH);
                            if (lockingProcesses != null && lockingProcesses.Count > 0)
                            {
                                foreach (Process p in lockingProcesses)
                                {
                                    LogManager.Log(TAG, $"GetLockingProcess Name: {p.ProcessName}");
                                }
                            }

                            retryTimes--;
                            Thread.Sleep(50);
                        }
                        LogManager.Log(TAG, $"Retry BI Data Times: {3 - retryTimes}");
                        #endregion

                        // The send is attempted after the wait even if the file is still locked;
                        // its own failure is caught here so it is logged separately from the
                        // checks above.
                        try
                        {
                            DateTime startTime = DateTime.Now;
                            LogManager.Log(TAG, $"Start DoSendBI");
                            UtilFunctions.DoSendBI();
                            // Elapsed seconds are formatted with two decimals, so 1.2345 s is
                            // logged as 1.23.
                            LogManager.Log(TAG, $"++++++++++++++++++DoSendBI Time: {(DateTime.Now - startTime).TotalSeconds.ToString("N2")}++++++++++++++++++");
                            LogManager.Log(TAG, $"DoSendBI Finished");
                        }
                        catch (Exception ex)
                        {
                            LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
                        }
                    }
                    else
                    {
                        LogManager.Log(TAG, $"File: {BIManager.BIDB_FILE_PATH} Not Exist");
                    }
                }
                else
                {
                    LogManager.Log(TAG, "No Internet not to Call Send BI");
                }
            }

            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Decides the first screen. An installed package goes straight to the launch screen;
        /// otherwise a worker task checks connectivity and hardware before the agree screen is
        /// settled. The waiting mask covers the window until that decision is posted.
        /// </summary>
        private void StartToCheck()
        {
            try
            {
                ShowPageWaitingMask(true);

                bool isAPPInstalled = _installManager.IsPackageInstalled();
                LogManager.Log(TAG, $"IsPackageInstalled: {isAPPInstalled}");

                if (isAPPInstalled)
                {
                    CurCheckStatus = CheckStatus.MuseTreeExists;
                    LogManager.Log(TAG, "Application is already installed.");
                    ShowPageWaitingMask(false);
                }
                else
                {
                    // Set immediately so the agree layout sits under the mask while the worker
                    // checks run; the dispatched code below then sets it again, to
                    // UserAgreeInstall or HardwareNotCompatible.
                    CurCheckStatus = CheckStatus.UserAgreeInstall;

                    Task.Run(async () =>
                    {
                        bool isHasInternet = false;
                        // Loops until a connectivity check passes. Each failure shows a modal
                        // retry dialog, and answering No shuts the app down and leaves the loop.
                        // In a do-while, continue jumps to the condition, which is still false, so
                        // a retry checks connectivity again.
                        do
                        {
                            if (!InstallManager.IsConnectedToInternet())
                            {
                                if (ShowRegionErrorDialog(isAllowedRetry: true, "Lan0014_NetworkError") == CommonDialogResult.No)
                                {
                                    ShutdownApp();
                                    break;
                                }

                                continue;
                            }

                            isHasInternet = true;
                        }
                        while (isHasInternet is false);

                        // Hardware is checked on the worker thread, and the result is stored
                        // before the dispatch below so CheckStatusChanged can read it there.
                        this.HardwareStatus = GetIsHWCompetible();

                        // The UI work is posted to the dispatcher at Background priority and
                        // awaited, so the status change, the BI write and hiding the mask happen
                        // together on the UI thread.
                        await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                        {
                            if (this.HardwareStatus != HardwareStatus.Success)
                            {
                                LogManager.Log(TAG, $"DeviceDescription: {HardwareCheck.DeviceDescription}");
                                CurCheckStatus = CheckStatus.HardwareNotCompatible;
                            }
                            else
                            {
                                CurCheckStatus = CheckStatus.UserAgreeInstall;
                            }

                            // BI for the hardware outcome is written on both branches, success
                            // included.
                            WriteHardwareStatusBI(this.HardwareStatus, HardwareCheck.DeviceDescription);

                            ShowPageWaitingMask(false);
                        }));
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Can be called from a worker thread: Invoke runs on the UI thread and blocks the caller
        /// until the window is hidden and shutdown is requested.
        /// </summary>
        private void ShutdownApp()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.Visibility = Visibility.Hidden;
                Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// Shows a modal notification with an optional Retry button and a Close button, and returns
        /// the user's choice. Dispatcher.Invoke lets a worker call it and wait for the answer;
        /// preShowAction runs on the UI thread just before the dialog is built.
        /// </summary>
        private CommonDialogResult ShowRegionErrorDialog(bool isAllowedRetry, string langKey, Action preShowAction = null)
        {
            var result = CommonDialogResult.No;

            Application.Current.Dispatcher.Invoke(() =>
            {
                preShowAction?.Invoke();

                CommonDialogWindow popWin = new CommonDialogWindow();
                popWin.DialogName.Title = GlobalVariable.LanguageMgr.GetString(langKey: "Lan0017_Notification");
                popWin.DialogName.Description = GlobalVariable.LanguageMgr.GetString(langKey: langKey);
                popWin.DialogName.OKBtnVisibility = isAllowedRetry ? Visibility.Visible : Visibility.Collapsed;
                // The Retry text is set even when the button is hidden; only its visibility
                // decides whether retry is offered.
                popWin.DialogName.OKText = GlobalVariable.LanguageMgr.GetString(langKey: "Lan0016_Retry");
                popWin.DialogName.CancelBtnVisibility = System.Windows.Visibility.Visible;
                popWin.DialogName.CancelText = GlobalVariable.LanguageMgr.GetString(langKey: "Lan0002_Close");
                popWin.DialogName.CloseBtnVisibility = Visibility.Collapsed;

                // The owner is the active window if there is one, else the application's main
                // window, so the dialog stays above whichever window the user is looking at.
                popWin.Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current.MainWindow;
                popWin.ShowDialog();

                result = popWin.CommonDialogResult;
            });

            return result;
        }

        /// <summary>
        /// BI is sent on a worker task so the UI thread is not held up. installer_check is
        /// "success" or "fail". reason is the enum's integer, except that None is reported as
        /// Others_Error.
        /// </summary>
        private void WriteHardwareStatusBI(HardwareStatus hardwareStatus, string strDescription)
        {
            try
            {
                Task.Run(() =>
                {
                    string installerCheckResult = hardwareStatus == HardwareStatus.Success ? "success" : "fail";
                    string reasonValue = hardwareStatus == HardwareStatus.None ? ((int)HardwareStatus.Others_Error).ToString() : ((int)hardwareStatus).ToString();
                    // The three fields are serialised as a flat JSON object of strings and passed
                    // as the event's category.
                    string strJsonData = JsonConvert.SerializeObject(new Dictionary<string, string>()
                    {
                        {"installer_check", installerCheckResult},
                        {"reason", reasonValue},
                        {"description", strDescription},
                    });

                    // Subject, page and the final argument are fixed numeric codes;
                    // WriteDeviceCategoryBI uses the same subject with a different page code and
                    // final argument.
                    BIManager.BISendEventNoWaitCombo((BI_SUBJECTS)64006,
                        category: strJsonData,
                        action: BI_BEHAVIOR.InfoLog,
                        page: (BI_PAGES)6400600,
                        count: 1,
                        20);
                });
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reports the device category as its integer under the key installer_download. Like the
        /// hardware BI, it is sent from a worker task so the Agree click returns immediately.
        /// </summary>
        private void WriteDeviceCategoryBI(DeviceCategory deviceCategory)
        {
            try
            {
                Task.Run(() =>
                {
                    string strJsonData = JsonConvert.SerializeObject(new Dictionary<string, string>()
                    {
                        {"installer_download", ((int)deviceCategory).ToString()}
                    });

                    BIManager.BISendEventNoWaitCombo((BI_SUBJECTS)64006,
                        category: strJsonData,
                        action: BI_BEHAVIOR.InfoLog,
                        page: (BI_PAGES)6400601,
                        count: 1,
                        21);
                });
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order and returns the first failure: Brand_Error, CN_Error,
        /// CPU_Error (Arm64 only), RAM_Error, then RTX_Error, VRAM_Error and Driver_Error when GPU
        /// checks apply. Any exception, or falling past every branch, yields Others_Error.
        /// </summary>
        private HardwareStatus GetIsHWCompetible()
        {
            try
            {
                // Defaults: a RAM threshold of 16 and GPU checks on. The architecture branch below
                // can raise the threshold or switch the GPU checks off.
                double checkRamSize = 16;
                bool checkGPUMemory = true;

                DateTime startTime = DateTime.Now;
                bool isBRIVERIA = HardwareCheck.IsBRIVERIADevice();
                LogManager.Log(TAG, $"isASUSPC TotalMilliseconds: {(DateTime.Now - startTime).TotalMilliseconds}");

                if (!isBRIVERIA)
                {
                    // Returns before any other check runs, so a Brand_Error hides every later
                    // result.
                    return HardwareStatus.Brand_Error;
                }

                startTime = DateTime.Now;
                bool isCN = HardwareCheck.CheckIsHdiCn();
                LogManager.Log(TAG, $"isHdiCn TotalMilliseconds: {(DateTime.Now - startTime).TotalMilliseconds}");

                if (isCN)
                {
                    return HardwareStatus.CN_Error;
                }

                // On Arm64, GPU checks are skipped and at least one of the two CPU checks must
                // pass; if both fail, the result is CPU_Error.
                if (MachineArchitecture == MachineArchitecture.Arm64)
                {
                    checkGPUMemory = false;

                    startTime = DateTime.Now;
                    bool isCPUGlymur = HardwareCheck.IsCPUX2Elite();
                    LogManager.Log(TAG, $"isCPUGlymur TotalMilliseconds: {(DateTime.Now - startTime).TotalMilliseconds}");

                    startTime = DateTime.Now;
                    bool isCPUN1Series = HardwareCheck.CPUisN1_Series();
                    LogManager.Log(TAG, $"isCPUN1Series TotalMilliseconds: {(DateTime.Now - startTime).TotalMilliseconds}");

                    if (!isCPUGlymur && !isCPUN1Series)
                    {
                        return HardwareStatus.CPU_Error;
                    }
                }
                else
                {
                    // On other architectures, a positive CPUisSTRIXHALO result raises the RAM
                    // threshold to 32 and skips GPU checks; otherwise the defaults stay. Example:
                    // such a CPU that passes CheckRam(32) returns Success without any GPU check.
                    startTime = DateTime.Now;
                    bool isSTRIXHALO = HardwareCheck.CPUisSTRIXHALO();
                    LogManager.Log(TAG, $"isCPUSTRIXHALO TotalMilliseconds: {(DateTime.Now - startTime).TotalMilliseconds}");

                    if (isSTRIXHALO)
                    {
                        checkRamSize = 32;
                        checkGPUMemory = false;
                    }
                }

                startTime = DateTime.Now;
                // The threshold chosen above is passed here; for example, a non-Arm64 machine
                // without that CPU is checked against 16.
                bool isRamCheck = HardwareCheck.CheckRam(checkRamSize);
                LogManager.Log(TAG, $"CheckRam TotalMilliseconds: {(DateTime.Now - startTime).TotalMilliseconds}");

                if (!isRamCheck)
                {
                    return HardwareStatus.RAM_Error;
                }

                // GPU, VRAM and driver are checked in that order, each returning its own status on
                // failure.
                if (checkGPUMemory)
                {
                    startTime = DateTime.Now;
                    bool isGpuCheck = HardwareCheck.CheckGpu();
                    LogManager.Log(TAG, $"CheckGpu TotalMilliseconds: {(DateTime.Now - startTime).TotalMilliseconds}");

                    if (!isGpuCheck)
                    {
                        return HardwareStatus.RTX_Error;
                    }

                    startTime = DateTime.Now;
                    bool isVramCheck = HardwareCheck.CheckVram();
                    LogManager.Log(TAG, $"CheckVram TotalMilliseconds: {(DateTime.Now - startTime).TotalMilliseconds}");

                    if (!isVramCheck)
                    {
                        return HardwareStatus.VRAM_Error;
                    }

                    startTime = DateTime.Now;
                    bool isDriverCheck = HardwareCheck.CheckNvidiaDriver();
                    LogManager.Log(TAG, $"CheckNvidiaDriver TotalMilliseconds: {(DateTime.Now - startTime).TotalMilliseconds}");
                    if (!isDriverCheck)
                    {
                        return HardwareStatus.Driver_Error;
                    }
                    // Every earlier failure has already returned, so reaching this line means all
                    // the flags are true.
                    if (isBRIVERIA && isGpuCheck && isVramCheck && isRamCheck && isDriverCheck)
                    {
                        LogManager.Log(TAG, "Your computer meets all the requirements.");
                        return HardwareStatus.Success;
                    }
                }
                else
                {
                    // Reached only when GPU checks were skipped, with RAM already passed.
                    if (!checkGPUMemory && isRamCheck)
                    {
                        LogManager.Log(TAG, "Your computer meets all the requirements.");
                        return HardwareStatus.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }

            // Fallback after a caught exception or an unmatched branch; WriteHardwareStatusBI
            // reports it as fail.
            return HardwareStatus.Others_Error;
        }

        /// <summary>
        /// Rebuilds the screen for a status. It first resets both buttons to visible with Close
        /// labels and hides the progress and launch panels, then applies the status's own text and
        /// buttons. Because of this reset, anything written to the screen before CurCheckStatus is
        /// set may be overwritten.
        /// </summary>
        private void CheckStatusChanged(CheckStatus checkStatus)
        {
            try
            {
                AgreeBtn.Visibility = Visibility.Visible;
                DeclineBtn.Visibility = Visibility.Visible;
                DeclineBtn.Content = GlobalVariable.LanguageMgr.GetString(langKey: "Lan0002_Close");
                CloseBtn.Content = GlobalVariable.LanguageMgr.GetString(langKey: "Lan0002_Close");
                ProgressDockPanel.Visibility = Visibility.Hidden;
                LaunchGrid.Visibility = Visibility.Hidden;

                if (checkStatus == CheckStatus.MuseTreeExists)
                {
                    DescriptionTextBlock.Text = GlobalVariable.LanguageMgr.GetString(langKey: "Lan0015_MuseTreeExists");
                    AgreeBtn.Content = GlobalVariable.LanguageMgr.GetString(langKey: "Lan0010_Launch");
                }

                else if (checkStatus == CheckStatus.HardwareNotCompatible)
                {
                    // Default text key. CPU_Error, CN_Error and Others_Error have no case below
                    // and keep it.
                    string checkResult = "Lan0012_DeviceNotMatch";
                    switch (this.HardwareStatus)
                    {
                        case HardwareStatus.Brand_Error:
                            // The Brand_Error device check failed, but the IsBRIVERIAManufacturer
                            // flag is set, so the general mismatch text is shown rather than the
                            // other one.
                            if (HardwareCheck.IsBRIVERIAManufacturer)
                            {
                                checkResult = "Lan0012_DeviceNotMatch";
                            }
                            else
                            {
                                checkResult = "Lan0020_OnlyForBRIVERIA";
                            }
                            break;
                        case HardwareStatus.RTX_Error:
                            checkResult = "Lan0023_HWNotRequired";
                            break;
                        case HardwareStatus.VRAM_Error:
                            checkResult = "Lan0024_VRAMNotMeet";
                            break;
                        case HardwareStatus.RAM_Error:
                            checkResult = "Lan0025_RAMNotMeet";
                            break;
                        case HardwareStatus.Driver_Error:
                            checkResult = "Lan0026_DriverNotMeet";
                            break;
                    }

                    DescriptionTextBlock.Text = GlobalVariable.LanguageMgr.GetString(langKey: checkResult);

                    // Opens the fixed link through the shell, so the system's default handler
                    // takes it.
                    RoutedEventHandler museTreeWebsiteClickEvent = (sender, e) =>
                    {
                        string url = $"https://www.vendor.example/software-solutions/musetree/";
                        LogManager.Log(TAG, "Open url: " + url);
                        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                    };
                    // Four spellings of the URL placeholder are tried, one of them with full-width
                    // parentheses, so whichever one the localised text uses becomes a clickable
                    // link.
                    UtilFunctions.ReplaceTextWithHyperlink(DescriptionTextBlock, "\"URL\"", GlobalVariable.LanguageMgr.GetString(langKey: "Lan0018_MuseTreeWebsite"), museTreeWebsiteClickEvent);
                    UtilFunctions.ReplaceTextWithHyperlink(DescriptionTextBlock, "%URL%", GlobalVariable.LanguageMgr.GetString(langKey: "Lan0018_MuseTreeWebsite"), museTreeWebsiteClickEvent);
                    UtilFunctions.ReplaceTextWithHyperlink(DescriptionTextBlock, "(URL)", GlobalVariable.LanguageMgr.GetString(langKey: "Lan0018_MuseTreeWebsite"), museTreeWebsiteClickEvent);
                    UtilFunctions.ReplaceTextWithHyperlink(DescriptionTextBlock, "（URL）", GlobalVariable.LanguageMgr.GetString(langKey: "Lan0018_MuseTreeWebsite"), museTreeWebsiteClickEvent);

                    // No install path is offered on incompatible hardware; only the Close button
                    // remains.
                    AgreeBtn.Visibility = Visibility.Hidden;
                }

                else if (checkStatus == CheckStatus.UserAgreeInstall)
                {
                    DescriptionTextBlock.Text = GlobalVariable.LanguageMgr.GetString(langKey: "Lan0004_StartingDownload");
                    AgreeBtn.Content = GlobalVariable.LanguageMgr.GetString(langKey: "Lan0006_Confirm");
                    // The launch panel, which holds the launch-after-install box, is shown only on
                    // the agree screen.
                    LaunchGrid.Visibility = Visibility.Visible;
                }
                else if (checkStatus == CheckStatus.Installing)
                {
                    // Progress starts at zero and OnInstallationStatusChanged moves it. Both
                    // buttons are hidden, so an install can only be stopped by closing the window.
                    DownloadProgressBar.Value = 0;
                    ProgressDockPanel.Visibility = Visibility.Visible;
                    AgreeBtn.Visibility = Visibility.Hidden;
                    DeclineBtn.Visibility = Visibility.Hidden;
                }

                else if (checkStatus == CheckStatus.InstallComplete)
                {
                    DescriptionTextBlock.Text = GlobalVariable.LanguageMgr.GetString(langKey: "Lan0009_InstallComplete");
                    AgreeBtn.Content = GlobalVariable.LanguageMgr.GetString(langKey: "Lan0010_Launch");

                    // When the launch box was ticked, the installer closes itself. The shutdown is
                    // queued at Background priority so this status update finishes first.
                    if (IsLaunchAfterInstall == true)
                    {
                        LogManager.Log(TAG, "Install Finish and Launch MuseTree Close Installer");

                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                        {
                            Application.Current.Shutdown();
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The same button acts as Launch or Confirm depending on the status; other statuses do
        /// nothing here.
        /// </summary>
        private void AgreeBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CurCheckStatus == CheckStatus.MuseTreeExists)
                {
                    // The shutdown is posted rather than called directly, so this click handler
                    // returns first.
                    _installManager.LaunchApp();

                    LogManager.Log(TAG, $"User Click Launch App");

                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        Application.Current.Shutdown();
                    }));
                }

                else if (CurCheckStatus == CheckStatus.UserAgreeInstall)
                {
                    // The device-category BI is queued before the install starts.
                    WriteDeviceCategoryBI(this.DeviceCategory);

                    DoInstallApp();
                }
                else if (CurCheckStatus == CheckStatus.InstallComplete)
                {
                    _installManager.LaunchApp();

                    LogManager.Log(TAG, $"User Click Launch App");

                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        Application.Current.Shutdown();
                    }));
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shuts down the whole application directly instead of closing this window.
        /// </summary>
        private void DeclineBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LogManager.Log(TAG, $"Close Installer App");
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Close goes through Window_Closing, so an install in progress asks for confirmation and
        /// BI is sent.
        /// </summary>
        private void StopBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        private void DefaultLaunchCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                if (cb != null)
                {
                    // IsChecked is a nullable bool; an indeterminate (null) state counts as
                    // unchecked.
                    IsLaunchAfterInstall = cb.IsChecked == true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Asks for confirmation when closing during an install, and uploads BI on every close that
        /// is not cancelled.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                //Incomplete download then shut down the application
                if (CurCheckStatus == CheckStatus.Installing)
                {
                    CommonDialogWindow popWin = new CommonDialogWindow();
                    popWin.DialogName.Title = GlobalVariable.LanguageMgr.GetString(langKey: "Lan0017_Notification");
                    popWin.DialogName.Description = GlobalVariable.LanguageMgr.GetString(langKey: "Lan0007_DownloadIncomplete");
                    popWin.DialogName.OKBtnVisibility = System.Windows.Visibility.Visible;
                    popWin.DialogName.OKText = GlobalVariable.LanguageMgr.GetString(langKey: "Lan0008_ContinueDownload");
                    popWin.DialogName.CancelText = GlobalVariable.LanguageMgr.GetString(langKey: "Lan0002_Close");
                    popWin.DialogName.CancelBtnVisibility = System.Windows.Visibility.Visible;
                    popWin.DialogName.CloseBtnVisibility = Visibility.Collapsed;

                    popWin.Owner = Window.GetWindow(this);
                    popWin.ShowDialog();

                    // No cancels the installation and lets the close go on; any other result
                    // cancels the close so the download continues.
                    if (popWin.CommonDialogResult == CommonDialogResult.No)
                    {
                        _installManager.CancelInstallation();
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }

                // SendBI runs on a worker, but Wait blocks the UI thread until it finishes, so the
                // upload completes before the window closes.
                if (!e.Cancel)
                {
                    Task.Run(() =>
                    {
                        SendBI();
                    }).Wait();
                }
            }

            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts the download unless the package has been installed since the first check. The
        /// download runs on a worker task, and its result is posted back to the UI thread.
        /// </summary>
        private void DoInstallApp()
        {
            try
            {
                if (_installManager.IsPackageInstalled())
                {
                    LogManager.Log(TAG, "Application is already installed.");
                    // CheckStatusChanged shows the already-installed text and the Launch button.
                    CurCheckStatus = CheckStatus.MuseTreeExists;
                }
                else
                {
                    CurCheckStatus = CheckStatus.Installing;

                    Task.Run(async () =>
                    {
                        try
                        {
                            // Progress events raised during the download arrive through
                            // OnInstallationStatusChanged while this await is pending.
                            StoreInstallResult result = await _installManager.DownloadStoreVersionAsync();
                            await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                            {
                                // Completed moves to the launch screen; Canceled and Failed return
                                // to the agree screen so the user can start again.
                                switch (result)
                                {
                                    case StoreInstallResult.Completed:
                                        {
                                            DescriptionTextBlock.Text = GlobalVariable.LanguageMgr.GetString(langKey: "Lan0009_InstallComplete");
                                            LogManager.Log(TAG, "Application installation Finished successfully!");
                                            CurCheckStatus = CheckStatus.InstallComplete;
                                            break;
                                        }
                                    case StoreInstallResult.Canceled:
                                        {
                                            LogManager.Log(TAG, "DownloadStoreVersionAsync Return Canceled");
                                            CurCheckStatus = CheckStatus.UserAgreeInstall;
                                            break;
                                        }
                                    case StoreInstallResult.Failed:
                                        {
                                            LogManager.Log(TAG, "Failed to install application installation.");
                                            // The status is set first, since CheckStatusChanged
                                            // rewrites the text to the starting-download one.
                                            CurCheckStatus = CheckStatus.UserAgreeInstall;
                                            DescriptionTextBlock.Text = GlobalVariable.LanguageMgr.GetString(langKey: "Lan0014_NetworkError");
                                            break;
                                        }
                                }
                            }));
                        }
                        catch (Exception ex)
                        {
                            LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Install progress may arrive on any thread, so the text and bar updates are posted to the
        /// dispatcher. Exceptions inside the posted work are caught there, because the outer catch
        /// only covers posting it.
        /// </summary>
        private void OnInstallationStatusChanged(object sender, InstallationStatusEventArgs e)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    try
                    {
                        DescriptionTextBlock.Text = e.StatusText;
                        DownloadProgressBar.Value = e.Progress;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Lets the user drag the window with the left button. DragMove throws if the button is no
        /// longer down, and the catch absorbs that.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Posts the change to the dispatcher, so any thread may call it and the mask changes later
        /// on the UI thread. The storyboard is started as controllable so the hide branch can stop
        /// and remove it.
        /// </summary>
        public bool ShowPageWaitingMask(bool isShow)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (isShow)
                    {
                        PageWaitingMask.Visibility = Visibility.Visible;
                        ImageLoop.Storyboard.Begin(this, true);
                    }
                    else
                    {
                        PageWaitingMask.Visibility = Visibility.Hidden;
                        ImageLoop.Storyboard.Stop(this);
                        ImageLoop.Storyboard.Remove(this);
                    }
                }));
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "--Exception--, Message: " + ex.Message + ", StackTrace: " + ex.StackTrace);
            }

            return true;
        }
        /// <summary>
        /// Takes the same path as StopBtn_Click, so Window_Closing still guards an install in
        /// progress.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "--Exception--, Message: " + ex.Message + ", StackTrace: " + ex.StackTrace);
            }
        }
    }
}
