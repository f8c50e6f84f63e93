using BusinessIntelligenceCollection;
using BusinessIntelligenceCollection.Collection;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using TelroLia.Managers;

namespace TelroLia.Utils
{
    public static class UtilFunctions
    {
        private static readonly string TAG = GlobalVariable.TAG + nameof(UtilFunctions);
        private const string REG_PATH_PERSONALIZE = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        #region Theme

        /// <summary>
        /// Windows' app setting: AppsUseLightTheme 0 means dark. A missing or unreadable value
        /// counts as light.
        /// </summary>
        public static bool IsRegLightTheme()
        {
            string value = string.Empty;
            return !RegHelpers.GetValue(Registry.CurrentUser, REG_PATH_PERSONALIZE, "AppsUseLightTheme", ref value) || value != "0";
        }

        /// <summary>
        /// Gives the window or control the brushes of GlobalVariable.DisplayTheme; its text blocks
        /// inherit the foreground.
        /// </summary>
        public static void ThemeChangeUtil(Control element)
        {
            bool isDark = GlobalVariable.DisplayTheme == DisplayTheme.Dark;
            element.Background = isDark ? new SolidColorBrush(Color.FromRgb(0x20, 0x20, 0x20)) : Brushes.White;
            element.Foreground = isDark ? Brushes.White : Brushes.Black;
        }

        #endregion

        /// <summary>
        /// Turns the first occurrence of searchText into a link that runs click; the text before
        /// and after it stays as plain runs. Nothing happens when the text is absent.
        /// </summary>
        public static void ReplaceTextWithHyperlink(TextBlock tb, string searchText, string hyperlinkText, RoutedEventHandler click)
        {
            // Text is read before Inlines are cleared, because clearing the inlines also empties
            // Text.
            string completeText = tb.Text;
            int foundAt = completeText.IndexOf(searchText);
            if (foundAt == -1)
            {
                return;
            }

            tb.Inlines.Clear();
            string firstPortion = completeText.Substring(0, foundAt);
            string lastPortion = completeText.Substring(foundAt + searchText.Length);

            if (!string.IsNullOrEmpty(firstPortion))
            {
                tb.Inlines.Add(new Run(firstPortion));
            }

            Hyperlink hLink = new Hyperlink(new Run(hyperlinkText))
            {
                Style = (Style)tb.FindResource("HyperlinkStyle"),
            };
            hLink.Click += click;
            tb.Inlines.Add(hLink);

            if (!string.IsNullOrEmpty(lastPortion))
            {
                tb.Inlines.Add(new Run(lastPortion));
            }
        }

        /// <summary>
        /// True while the file cannot be opened exclusively.
        /// </summary>
        public static bool IsFileLocked(string path)
        {
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
            }
            catch (IOException)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hands the stored BI events to the BI client for upload and logs what it reports.
        /// </summary>
        public static void DoSendBI()
        {
            try
            {
                BITrackingManager manager = BusinessIntelligenceWin32Dispatcher.Context.GetInstance(TrackingManagerID.Service);
                int sent = manager.UploadStoredEvents(BIManager.BIDB_FILE_PATH);
                LogManager.Log(TAG, $"BI events uploaded: {sent}");
            }
            catch (Exception e)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + e.Message + ", StackTrace : " + e.StackTrace);
            }
        }
    }
}
