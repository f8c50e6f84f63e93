/*
 * Shows the dialog body in a window laid over the application's main window, either maximized with
 * it or copying its position and size. The window turns the dialog's button events into a result:
 * CommonDialogResult records which button was pressed, and DialogResult is set to close a window
 * shown with ShowDialog.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace TelroLia.CommonControls.Dialog
{
    /// <summary>
    /// CommonDialogWindow.xaml 的互動邏輯
    /// </summary>
    public partial class CommonDialogWindow : Window
    {
        /// <summary>
        /// Holds Yes, No or Close. Cancel and Close both set DialogResult to false, so only this
        /// field tells those two apart.
        /// </summary>
        public CommonDialogResult CommonDialogResult;

        public CommonDialogWindow()
        {
            InitializeComponent();
        }

        #region Window Event

        private void CommonDialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                Left = Application.Current.MainWindow.Left;
                Top = Application.Current.MainWindow.Top;
                Width = Application.Current.MainWindow.Width;
                Height = Application.Current.MainWindow.Height;

                WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // On a narrow main window (below 400), the content border is shrunk to the window
                // width so it is not cut off.
                if (Width < 400)
                {
                    DialogName.ContentBorder.Width = Width;
                }
            }
            AutomationProperties.SetName(wCommonDialogWindow, DialogName.Title);
        }
        #endregion Window Event

        #region User Event Handler

        private void DialogName_OKBtnClick(object sender, RoutedEventArgs e)
        {
            CommonDialogResult = CommonDialogResult.Yes;
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return this value.
            DialogResult = true;
        }

        private void DialogName_CancelBtnClick(object sender, RoutedEventArgs e)
        {
            CommonDialogResult = CommonDialogResult.No;
            DialogResult = false;
        }

        private void DialogName_CloseBtnClick(object sender, RoutedEventArgs e)
        {
            CommonDialogResult = CommonDialogResult.Close;
            DialogResult = false;
        }

        #endregion User Event Handler
    }
}
