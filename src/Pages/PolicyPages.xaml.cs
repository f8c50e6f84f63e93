/*
 * Builds a modal window that shows localized privacy-policy paragraphs and returns the user's
 * accept or decline through DialogResult. The constructor fills the content stack once from eleven
 * language keys. Each paragraph becomes a wrapped TextBlock, and a placeholder token in it is
 * swapped for a clickable privacy-notice link. Loaded subscribes to the global theme event and
 * applies the current theme at once, and Unloaded removes the same handler. Clicking the link or
 * the privacy-policy button opens a policy page in the default browser, with the address chosen
 * from the current language code.
 */
using TelroLia.Element;
using TelroLia.Managers;
using TelroLia.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace TelroLia.Pages
{
    /// <summary>
    /// PolicyPages.xaml 的交互逻辑
    /// </summary>
    public partial class PolicyPages : Window
    {
        /// <summary>
        /// Log prefix made of the global tag plus this class name, passed to every LogManager.Log
        /// call in this window.
        /// </summary>
        private static string TAG = GlobalVariable.TAG + nameof(PolicyPages);
        int pageId = 0;
        private Dictionary<string, SectionInfo> paragraphDict = new Dictionary<string, SectionInfo>();
        private const int sectionLineHeight = 12;
        private const int textFontSize = 12;
        private const string fontFamily = "SegoeUI";

        /// <summary>
        /// 构造函数
        /// </summary>
        public PolicyPages(int currentPage)
        {
            // InitializeComponent must run first so the named content elements exist before
            // SetPrivacyPolicyContent fills them.
            InitializeComponent();

            this.pageId = currentPage;

            // Content is built once here, before Loaded, so each paragraph's text color comes from
            // the theme active at construction.
            SetPrivacyPolicyContent();
        }

        /// <summary>
        /// 页面加载事件处理程序
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">事件参数</param>
        private void OnPolicyPageLoaded(object sender, RoutedEventArgs e)
        {
            // Subscribing here and unsubscribing in Unloaded keeps the static global event from
            // holding on to this window after it is unloaded.
            GlobalVariable.ThemeChange += new EventHandler(Theme_Change);

            // Called directly with null arguments so the current theme is applied now rather than
            // at the next theme change.
            this.Theme_Change(this, null);
        }

        /// <summary>
        /// 页面卸载事件处理程序
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">事件参数</param>
        private void OnPolicyPageUnloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate for the same instance method compares equal to the one added in
            // Loaded, so this removes that subscription.
            GlobalVariable.ThemeChange -= new EventHandler(Theme_Change);
        }

        /// <summary>
        /// 切换主题事件
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">参数</param>
        private void Theme_Change(object sender, EventArgs e)
        {
            // Exceptions from the theme utility are logged and swallowed, so a failed theme switch
            // does not propagate out of the event.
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
        /// 设置隐私声明的文本
        /// </summary>
        private void SetPrivacyPolicyContent()
        {
            // Paragraphs are looked up, substituted and added in order. Any exception stops the
            // loop, leaves the paragraphs added so far on screen, and is logged with its HResult
            // and stack trace.
            try
            {
                // Clearing first keeps a repeated call from stacking duplicate paragraphs.
                ucPrivacyPolicy.ContentStack.Children.Clear();

                // Localized button labels, put into the paragraph text below so the text names the
                // buttons as the user sees them.
                string sAgree = GlobalVariable.LanguageMgr.GetString("Lan0046_Agree");
                string sDecline = GlobalVariable.LanguageMgr.GetString("Lan0047_Decline");

                // Eleven paragraphs, with i running from 0 to 10.
                for (int i = 0; i < 11; ++i)
                {
                    // Both numbers advance with i: i = 0 gives Lan0035_PP1 and i = 10 gives
                    // Lan0045_PP11. Since i + 35 stays two digits, every key has four digits after
                    // "Lan".
                    string key = $"Lan00{i + 35}_PP{i + 1}";
                    string value = GlobalVariable.LanguageMgr.GetString(key);

                    // Replace "I agree" and "Decline" with localized values
                    value = value.Replace("<%I agree%>", sAgree);
                    value = value.Replace("<%Decline%>", sDecline);

                    // Paragraphs that are empty after substitution are skipped. The margin below
                    // uses i, not the count shown, so a blank first paragraph makes the next one
                    // start with the 24-unit gap.
                    if (!String.IsNullOrEmpty(value))
                    {
                        TextBlock textBlock = SetText(value, textFontSize, false, fontFamily);
                        
                        // The first paragraph sits 8 units below the top, and each later one is 24
                        // units below the previous.
                        textBlock.Margin = new Thickness(0, i > 0 ? 24 : 8, 0, 0);

                        string privacyNoticeKey = "Lan0028_PrivacyNotice";
                        string privacyNoticeText = GlobalVariable.LanguageMgr.GetString(privacyNoticeKey);
                        // The privacy-notice label becomes the link text. Only the first
                        // occurrence of the token is replaced, and paragraphs without it keep
                        // their plain Text.
                        ReplaceTextWithHyperlink(textBlock, "%BRIVERIA_PP%", privacyNoticeText);

                        ucPrivacyPolicy.ContentStack.Children.Add(textBlock);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, $"HResult: 0x{ex.HResult:X8}, Message: {ex.Message}");
                LogManager.Log(TAG, $"StackTrace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// 设置文本
        /// </summary>
        /// <param name="text">文本</param>
        /// <param name="size">字号</param>
        /// <param name="isBold">是否加粗</param>
        /// <returns>文本块</returns>
        private TextBlock SetText(string text, int size, bool isBold, string fontFamily)
        {
            // The foreground is white in the dark theme and black otherwise, read once when the
            // block is built.
            TextBlock textBlock = new TextBlock
            {
                FontFamily = new FontFamily(fontFamily),
                Foreground = GlobalVariable.DisplayTheme == DisplayTheme.Dark ? new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)) : new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)),
                FontSize = size,
                TextWrapping = TextWrapping.Wrap,
                Text = text
            };

            if (isBold)
            {
                textBlock.FontWeight = FontWeights.Bold;
            }

            return textBlock;
        }

        /// <summary>
        /// Splits the TextBlock's text at the first match of searchText into a leading Run, a
        /// Hyperlink showing hyperlinkText, and a trailing Run. It does nothing if sender is not a
        /// TextBlock or the token is absent. Example: "See %X% now." with token "%X%" yields Run
        /// "See ", the link, then Run " now.".
        /// </summary>
        private void ReplaceTextWithHyperlink(object sender, string searchText, string hyperlinkText)
        {
            if (sender is TextBlock tb)
            {
                // Get the full text an it locate the substring comprising 
                // the search text.
                string completeText = tb.Text;
                int foundAt = completeText.IndexOf(searchText);

                // If found, prepare and replace the plain text by an hyperlink control.
                if (foundAt != -1)
                {
                    // Clearing Inlines also empties Text, which is why the full text was captured
                    // before this step.
                    tb.Inlines.Clear();

                    string firstPortion = completeText.Substring(0, foundAt);
                    string lastPortion = completeText.Substring(foundAt + searchText.Length);

                    // Empty leading or trailing parts are not added, so a token at either end of
                    // the text produces no empty Run.
                    if (!string.IsNullOrEmpty(firstPortion))
                    {
                        tb.Inlines.Add(new Run(firstPortion));
                    }

                    // FindResource throws if HyperlinkStyle cannot be resolved, and that exception
                    // reaches the catch in SetPrivacyPolicyContent.
                    Hyperlink hLink = new Hyperlink(new Run(hyperlinkText))
                    {
                        NavigateUri = new Uri("https://www.vendor.example/Terms_of_Use_Notice_Privacy_Policy/Privacy_Policy/"),
                        Style = (Style)FindResource("HyperlinkStyle"),
                    };
                    // NavigateUri must be set for the Hyperlink to raise RequestNavigate on click;
                    // the handler then chooses the actual address from the language code.
                    hLink.RequestNavigate += Hyperlink_RequestNavigate;
                    tb.Inlines.Add(hLink);

                    if (!string.IsNullOrEmpty(lastPortion))
                    {
                        tb.Inlines.Add(new Run(lastPortion));
                    }
                }
            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Address rule, shared with PrivacyPolicyButton_Click: "cn" uses the China host, and
            // "global" and "en" use the default path. Any other code, such as "de", is inserted as
            // the first path segment on the main host.
            try
            {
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
                // UseShellExecute = true lets the shell open the address in the default browser
                // instead of trying to run it as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(hyperlinkAddress) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message + ", StackTrace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the same address rule and browser launch as Hyperlink_RequestNavigate, for the
        /// button in the window.
        /// </summary>
        private void PrivacyPolicyButton_Click(object sender, RoutedEventArgs e)
        {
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
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(hyperlinkAddress) { UseShellExecute = true });
        }

        /// <summary>
        /// The signature matches EventHandler rather than RoutedEventHandler, which is the delegate
        /// type of PrivacyUserControl.OKBtnClick. A DialogResult of true is what ShowDialog returns
        /// to the opener as acceptance.
        /// </summary>
        private void OnClickConfirmBtn(object sender, EventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// ShowDialog returns false to the opener, the decline answer.
        /// </summary>
        private void OnClickCancelBtn(object sender, EventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
