/*
 * Runs a welcome dialog that shows localized consent text with inline links, a theme-dependent
 * animation, and Agree and Decline buttons whose choice becomes the dialog result. Agree stays
 * disabled until the content is scrolled to within 8 units of its end, or it is enabled at load
 * when nothing needs scrolling. Loaded subscribes to the global theme event, applies the theme,
 * fills in the text and sets the accessibility name. Unloaded removes the subscription.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using TelroLia.Managers;
using TelroLia.Utils;

namespace TelroLia.Pages
{
    /// <summary>
    /// WelcomePageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WelcomePageWindow : Window
    {
        private static string TAG = GlobalVariable.TAG + nameof(WelcomePageWindow);

        /// <summary>
        /// 构造函数
        /// </summary>
        public WelcomePageWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 加载事件
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">参数</param>
        private void wWelcomePageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removed again in Unloaded, so the static global event does not keep this window
                // alive.
                GlobalVariable.ThemeChange += new EventHandler(Theme_Change);

                this.Theme_Change(this, null);

                this.UpdateWelcomePageContent();

                // Gives screen readers the window title as the window's name.
                AutomationProperties.SetName(this.wWelcomePageWindow, this.Title);
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        private void UpdateWelcomePageContent()
        {
            try
            {
                // Replaces the app-name placeholder with a fixed name. The later tokens are handed
                // to UtilFunctions together with the click handler each link should run.
                WelcomeTextBlock.Text = WelcomeTextBlock.Text.Replace("<%app_name%>", "MuseTree");
                UtilFunctions.ReplaceTextWithHyperlink(CollectDataTextBlock1, "%anonymous data%", GlobalVariable.LanguageMgr.GetString("Lan0048_AnonymousData"), OpenDialogHyperlink_Click);
                CollectDataTextBlock2.Text = CollectDataTextBlock2.Text.Replace("<%Decline%>", GlobalVariable.LanguageMgr.GetString("Lan0047_Decline"));
                UtilFunctions.ReplaceTextWithHyperlink(CollectDataTextBlock3, "<%BRIVERIA_PP%>", GlobalVariable.LanguageMgr.GetString("Lan0028_PrivacyNotice"), Hyperlink_Click);

                // UpdateLayout forces measure and arrange now, so ScrollableHeight reflects the
                // replaced text before it is checked. If everything fits (0) or the height is
                // unknown (NaN), no scroll can reach the end, so Agree is enabled here.
                this.UpdateLayout();
                if(double.IsNaN(ContentScrollViewer.ScrollableHeight) || ContentScrollViewer.ScrollableHeight == 0)
                {
                    AgreeBtn.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// 卸载事件
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">参数</param>
        private void wWelcomePageWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GlobalVariable.ThemeChange -= new EventHandler(Theme_Change);
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// 主题切换事件
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">参数</param>
        private void Theme_Change(object sender, EventArgs e)
        {
            try
            {
                UtilFunctions.ThemeChangeUtil(this);

                // The dark theme loads the dark animation file and any other theme the light one,
                // and playback restarts after the path changes.
                if (GlobalVariable.DisplayTheme == DisplayTheme.Dark)
                {
                    this.LottieAnimationViewWelcome.ResourcePath = "pack://application:,,,/Video/welcome-page_DK.json";
                }
                else
                {
                    this.LottieAnimationViewWelcome.ResourcePath = "pack://application:,,,/Video/welcome-page_LT.json";
                }

                LottieAnimationViewWelcome.PlayAnimation();
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // "cn" picks the China host, and "global" and "en" use the default path. Any other
                // code is inserted as the first path segment on the main host.
                string hyperlinkAddress = "https://www.vendor.example/Terms_of_Use_Notice_Privacy_Policy/Privacy_Policy/";
                if (GlobalVariable.CurrentLanguageCode == "cn")
                {
                    hyperlinkAddress = "https://cn.vendor.example/Terms_of_Use_Notice_Privacy_Policy/Privacy_Policy/";
                }
                else if (GlobalVariable.CurrentLanguageCode == "global" || GlobalVariable.CurrentLanguageCode == "en")
                {
                    hyperlinkAddress = "https://www.vendor.example/Terms_of_Use_Notice_Privacy_Policy/Privacy_Policy/";
                }
                else
                {
                    hyperlinkAddress = $"https://www.vendor.example/{GlobalVariable.CurrentLanguageCode}/Terms_of_Use_Notice_Privacy_Policy/Privacy_Policy/";
                }
                LogManager.Log(TAG, "PP url: " + hyperlinkAddress);
                Process.Start(new ProcessStartInfo(hyperlinkAddress) { UseShellExecute = true });
            }
            catch(Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }
     
        private void OpenDialogHyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows the policy dialog modally with this window as owner, so it stays on top
                // and blocks input here until it closes.
                new PolicyPages(0) { Owner = GetWindow(this) }.ShowDialog();
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        #region 鼠标事件

        private void AgreeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and returns this value to
            // the caller.
            this.DialogResult = true;
        }

        private void DeclineBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void LeftGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // A left grid 1 unit wide or less, such as one collapsed to 0, centers the right
                // grid; any wider left grid keeps it left-aligned.
                this.RightGrid.HorizontalAlignment = LeftGrid.ActualWidth > 1 ? HorizontalAlignment.Left : HorizontalAlignment.Center;
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        private void CustomScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // Ignores scroll events raised before loading completes; UpdateWelcomePageContent
                // does the initial check.
                if (this.IsLoaded)
                {
                    // The 8-unit slack counts near the bottom as the bottom. With ScrollableHeight
                    // 500, an offset of 492 enables Agree (500 >= 500) but 491 does not. Nothing
                    // disables it again after the user scrolls back up.
                    if (double.IsNaN(ContentScrollViewer.ScrollableHeight) || e.VerticalOffset+8 >= ContentScrollViewer.ScrollableHeight)
                    {
                        AgreeBtn.IsEnabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }
        #endregion
    }
}
