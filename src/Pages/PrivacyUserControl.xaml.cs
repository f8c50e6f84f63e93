/*
 * Defines a reusable dialog body whose title, content and confirm-button texts are bindable
 * dependency properties. It turns its OK and Cancel button clicks into plain EventHandler events,
 * leaving the hosting window to decide what each choice does.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TelroLia.Pages
{
    /// <summary>
    /// PrivacyUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class PrivacyUserControl : UserControl
    {
        /// <summary>
        /// Registered with an empty-string default so bindings read "" instead of null until a
        /// value is set.
        /// </summary>
        public static readonly DependencyProperty TitleTextProperty =
            DependencyProperty.Register("TitleText", typeof(string), typeof(PrivacyUserControl), new PropertyMetadata(""));

        public static readonly DependencyProperty ContentTextProperty =
            DependencyProperty.Register("ContentText", typeof(string), typeof(PrivacyUserControl), new PropertyMetadata(""));

        /// <summary>
        /// Shows "Accept" when the host sets no text of its own.
        /// </summary>
        public static readonly DependencyProperty ConfirmButtonTextProperty =
            DependencyProperty.Register("ConfirmButtonText", typeof(string), typeof(PrivacyUserControl), new PropertyMetadata("Accept"));

        /// <summary>
        /// This is only a CLR wrapper. Bindings and styles call GetValue and SetValue directly, so
        /// any extra logic placed in these accessors would be skipped.
        /// </summary>
        public string TitleText
        {
            get { return (string)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }

        public string ContentText
        {
            get { return (string)GetValue(ContentTextProperty); }
            set { SetValue(ContentTextProperty, value); }
        }

        public string ConfirmButtonText
        {
            get { return (string)GetValue(ConfirmButtonTextProperty); }
            set { SetValue(ConfirmButtonTextProperty, value); }
        }

        /// <summary>
        /// Raised with this control as sender; a click does nothing if no handler is attached.
        /// </summary>
        public event EventHandler OKBtnClick;        
        public event EventHandler CancelBtnClick;

        public PrivacyUserControl()
        {
            InitializeComponent();
        }

        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            OKBtnClick?.Invoke(this, EventArgs.Empty);
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {            
            CancelBtnClick?.Invoke(this, EventArgs.Empty);
        }

        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }
    }
}
