/*
 * Provides a reusable dialog body whose title, description, button captions and the visibility of
 * its OK, Cancel and Close buttons are set through dependency properties. Each inner button click
 * is re-raised as a public event, with the dialog as sender, so a host can react without reaching
 * into the template. When loaded, the control applies the current theme and subscribes to the
 * global theme-change event. When unloaded, it removes that subscription. On load, keyboard focus
 * goes to Cancel if it is visible, otherwise to OK. Errors in these lifecycle handlers are logged
 * and not rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelroLia.Managers;
using TelroLia.Utils;

namespace TelroLia.CommonControls.Dialog
{
    /// <summary>
    /// CommonDialog.xaml 的互動邏輯
    /// </summary>
    public partial class CommonDialog : UserControl
    {
        /// <summary>
        /// Prefix that tags every log entry written by this control.
        /// </summary>
        private static string TAG = GlobalVariable.TAG + nameof(CommonDialog);

        /// <summary>
        /// The text properties default to an empty string, and each button's visibility defaults to
        /// Collapsed, so a caller must set a button Visible for it to appear.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            System.Windows.DependencyProperty.Register("Title", typeof(string), typeof(CommonDialog), new PropertyMetadata(""));

        public static readonly DependencyProperty DescriptionProperty =
            System.Windows.DependencyProperty.Register("Description", typeof(string), typeof(CommonDialog), new PropertyMetadata(""));

        public static readonly DependencyProperty OKTextProperty =
            System.Windows.DependencyProperty.Register("OKText", typeof(string), typeof(CommonDialog),
                new PropertyMetadata(""));

        public static readonly DependencyProperty CancelTextProperty =
            System.Windows.DependencyProperty.Register("CancelText", typeof(string), typeof(CommonDialog),
                new PropertyMetadata(""));

        public static readonly DependencyProperty OKBtnVisibilityProperty =
            System.Windows.DependencyProperty.Register("OKBtnVisibility", typeof(Visibility), typeof(CommonDialog),
                new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty CancelBtnVisibilityProperty =
            System.Windows.DependencyProperty.Register("CancelBtnVisibility", typeof(Visibility), typeof(CommonDialog),
                new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty CloseBtnVisibilityProperty =
            System.Windows.DependencyProperty.Register("CloseBtnVisibility", typeof(Visibility), typeof(CommonDialog),
                new PropertyMetadata(Visibility.Collapsed));

        public CommonDialog()
        {
            InitializeComponent();
        }

        #region User Properties

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public string OKText
        {
            get { return (string)GetValue(OKTextProperty); }
            set { SetValue(OKTextProperty, value); }
        }

        public string CancelText
        {
            get { return (string)GetValue(CancelTextProperty); }
            set { SetValue(CancelTextProperty, value); }
        }

        public Visibility OKBtnVisibility
        {
            get { return (Visibility)GetValue(OKBtnVisibilityProperty); }
            set { SetValue(OKBtnVisibilityProperty, value); }
        }

        public Visibility CancelBtnVisibility
        {
            get { return (Visibility)GetValue(CancelBtnVisibilityProperty); }
            set { SetValue(CancelBtnVisibilityProperty, value); }
        }

        public Visibility CloseBtnVisibility
        {
            get { return (Visibility)GetValue(CloseBtnVisibilityProperty); }
            set { SetValue(CloseBtnVisibilityProperty, value); }
        }

        #endregion User Properties

        #region User Events

        /// <summary>
        /// Each event is raised with this control as sender and the inner button's RoutedEventArgs
        /// passed through, so handlers see the dialog rather than the button.
        /// </summary>
        public event RoutedEventHandler OKClick;

        public event RoutedEventHandler CancelClick;

        public event RoutedEventHandler CloseClick;

        #endregion User Events

        #region User Event Handler

        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            OKClick?.Invoke(this, e);
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            CancelClick?.Invoke(this, e);
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseClick?.Invoke(this, e);
        }

        #endregion User Event Handler

        #region UC Event

        /// <summary>
        /// Subscribes to theme changes and then calls the handler once directly, so the current
        /// theme is applied before any change notification arrives.
        /// </summary>
        private void ucCommonDialog_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GlobalVariable.ThemeChange += Theme_Change;
                Theme_Change(this, null);

                // Cancel wins over OK when both are shown, so the non-committing choice holds
                // initial focus. If neither is visible, focus is left where it was.
                if (CancelBtnVisibility == Visibility.Visible)
                {
                    System.Windows.Input.Keyboard.Focus(CancelBtn);
                }
                else if (OKBtnVisibility == Visibility.Visible)
                {
                    System.Windows.Input.Keyboard.Focus(OKBtn);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so a failure in theming or focus does not
                // stop the dialog from loading.
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message +
                                              ", StackTrace : " + ex.StackTrace, "ucCommonDialog_Loaded");
            }
        }

        /// <summary>
        /// Undoes the subscription made in Loaded; without it, the event on GlobalVariable would
        /// keep invoking this control after it leaves the visual tree.
        /// </summary>
        private void ucCommonDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GlobalVariable.ThemeChange -= Theme_Change;
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message +
                                              ", StackTrace : " + ex.StackTrace, "ucCommonDialog_Unloaded");
            }
        }

        /// <summary>
        /// Receives null args when called from Loaded; it ignores sender and args and reapplies
        /// theming to the whole control, logging any failure instead of throwing.
        /// </summary>
        private void Theme_Change(object sender, EventArgs e)
        {
            try
            {
                UtilFunctions.ThemeChangeUtil(this);
            }
            catch (Exception ex)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + ex.Message +
                                              ", StackTrace : " + ex.StackTrace, "Theme_Change");
            }
        }

        #endregion UC Event
    }
}
