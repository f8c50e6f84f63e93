using System;
using System.Windows;
using System.Windows.Controls;

namespace TelroLia.Themes
{
    /// <summary>
    /// Attached properties that turn plain Buttons into title-bar window-state and close buttons,
    /// and hold a window's UniversalTitleBar.
    /// </summary>
    public class UniversalWindowStyle
    {
        /// <summary>
        /// Gets the <see cref="UniversalTitleBar"/> of the window.
        /// </summary>
        /// <param name="element">The window.</param>
        /// <returns>The <see cref="UniversalTitleBar"/> of the window.</returns>
        public static UniversalTitleBar GetTitleBar(DependencyObject element)
        {
            return (UniversalTitleBar)element.GetValue(TitleBarProperty);
        }

        /// <summary>
        /// Sets the <see cref="UniversalTitleBar"/> of the window.
        /// </summary>
        /// <param name="element">The window.</param>
        /// <param name="value">The <see cref="UniversalTitleBar"/>.</param>
        public static void SetTitleBar(DependencyObject element, UniversalTitleBar value)
        {
            element.SetValue(TitleBarProperty, value);
        }

        /// <summary>
        /// Gets the <see cref="WindowState"/> of the state button.
        /// </summary>
        /// <param name="element">The state button.</param>
        /// <returns>The <see cref="WindowState"/> of the state button.</returns>
        public static WindowState? GetTitleBarButtonState(DependencyObject element)
        {
            return (WindowState?)element.GetValue(TitleBarButtonStateProperty);
        }

        /// <summary>
        /// Sets the <see cref="WindowState"/> of the state button.
        /// </summary>
        /// <param name="element">The state button.</param>
        /// <param name="value">The <see cref="WindowState"/>.</param>
        public static void SetTitleBarButtonState(DependencyObject element, WindowState? value)
        {
            element.SetValue(TitleBarButtonStateProperty, value);
        }

        /// <summary>
        /// Gets whether the button is the close button or not.
        /// </summary>
        /// <param name="element">The button.</param>
        /// <returns>Whether the button is the close button or not.</returns>
        public static bool GetIsTitleBarCloseButton(DependencyObject element)
        {
            return (bool)element.GetValue(IsTitleBarCloseButtonProperty);
        }

        /// <summary>
        /// Sets whether the button is the close button or not.
        /// </summary>
        /// <param name="element">The button.</param>
        /// <param name="value">Whether the button is the close button or not.</param>
        public static void SetIsTitleBarCloseButton(DependencyObject element, bool value)
        {
            element.SetValue(IsTitleBarCloseButtonProperty, value);
        }

        /// <summary>
        /// Assigning null to TitleBar is rejected with an exception thrown from the SetValue call.
        /// </summary>
        private static void OnTitleBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                throw new NotSupportedException("TitleBar property should not be null.");
            }
        }

        private static void OnButtonStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws InvalidCastException if the property is attached to anything other
            // than a Button.
            var button = (Button)d;
            // Clearing the state to null detaches the handler, so the button stops changing the
            // window.
            if (e.OldValue is WindowState)
            {
                button.Click -= StateButton_Click;
            }
            if (e.NewValue is WindowState)
            {
                // Removing before adding keeps exactly one subscription when the state changes
                // from one WindowState to another.
                button.Click -= StateButton_Click;
                button.Click += StateButton_Click;
            }
        }

        private static void OnIsCloseButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (Button)d;
            if ((bool)e.OldValue)
            {
                button.Click -= CloseButton_Click;
            }
            if ((bool)e.NewValue)
            {
                // Removing first means the handler is never attached twice, so one click never
                // calls Close twice.
                button.Click -= CloseButton_Click;
                button.Click += CloseButton_Click;
            }
        }

        /// <summary>
        /// Sets the owning window to the button's WindowState and adjusts the size limits to match.
        /// </summary>
        private static void StateButton_Click(object sender, RoutedEventArgs e)
        {
            var widget = (DependencyObject)sender;
            var window = Window.GetWindow(widget);
            var buttonState = GetTitleBarButtonState(widget);

            if (buttonState.Value == WindowState.Maximized)
            {
                // Clearing the size limits lets the maximized window fill the screen instead of
                // being held to its min and max sizes.
                window.MaxHeight = double.PositiveInfinity;
                window.MinHeight = 0;
                window.MaxWidth = double.PositiveInfinity;
                window.MinWidth = 0;
            }
            else if (buttonState.Value == WindowState.Normal)
            {
                // Restoring to Normal keeps the window at least 330 by 330. Minimized leaves the
                // limits unchanged.
                window.MinWidth = 330;
                window.MinHeight = 330;
            }

            if (window != null && buttonState.HasValue)
            {
                window.WindowState = buttonState.Value;
            }
        }

        private static void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            var widget = (DependencyObject)sender;
            var window = Window.GetWindow(widget);
            // GetWindow returns null when the button is not hosted in a window, so the click then
            // does nothing.
            window?.Close();
        }

        /// <summary>
        /// The default UniversalTitleBar is created once and shared by every element that never
        /// sets its own.
        /// </summary>
        public static readonly DependencyProperty TitleBarProperty =
            DependencyProperty.RegisterAttached(
                "TitleBar",
                typeof(UniversalTitleBar),
                typeof(UniversalWindowStyle),
                new PropertyMetadata(new UniversalTitleBar(), OnTitleBarChanged));

        /// <summary>
        /// Null means the button is not a state button, and no click handler is attached.
        /// </summary>
        public static readonly DependencyProperty TitleBarButtonStateProperty =
            DependencyProperty.RegisterAttached(
                "TitleBarButtonState",
                typeof(WindowState?),
                typeof(UniversalWindowStyle),
                new PropertyMetadata(null, OnButtonStateChanged));

        public static readonly DependencyProperty IsTitleBarCloseButtonProperty =
            DependencyProperty.RegisterAttached(
                "IsTitleBarCloseButton",
                typeof(bool),
                typeof(UniversalWindowStyle),
                new PropertyMetadata(false, OnIsCloseButtonChanged));
    }
}
