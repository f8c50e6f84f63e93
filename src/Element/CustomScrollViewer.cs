/*
 * Extends ScrollViewer so that mouse-wheel scrolling can glide to its target with an eased
 * animation instead of jumping. Because ScrollViewer's offsets are read-only, the animation runs
 * on internal proxy properties whose change callbacks forward each value to ScrollToVerticalOffset
 * or ScrollToHorizontalOffset. While an animation is running, further wheel notches add to the
 * pending target, so fast scrolling accumulates. At the top or bottom edge, the wheel event is
 * left unhandled so an outer scroller can take it. The viewer also plays the scroll bar template's
 * storyboards when scrolling with the pointer over the track. It uses a timer to play the leave
 * storyboard once the pointer has gone.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace TelroLia.Element
{
    /// <summary>
    /// ScrollViewer with inertia, Mouse wheel event processing
    /// </summary>
    public class CustomScrollViewer : ScrollViewer
    {
        #region Private Member Variables
        /// <summary>
        /// Target offsets of wheel scrolling. While _isRunning is true, each notch adds to these
        /// rather than restarting from the live offset.
        /// </summary>
        private double _totalVerticalOffset;
        private double _totalHorizontalOffset;

        /// <summary>
        /// Set when an animation starts, and cleared only by the completion of the animation whose
        /// target still equals the latest total.
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// Last offsets reported by OnScrollChanged, kept so they can be reapplied after a template
        /// swap.
        /// </summary>
        private double _verticalOffset;
        private double _horizontalOffset;
        #endregion

        #region OnTemplateChanged
        /// <summary>
        /// After changing the Template, we need to assign _verticalOffset and _horizontalOffset values to each other
        /// </summary>
        /// <param name="oldTemplate"></param>
        /// <param name="newTemplate"></param>
        protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
        {
            base.OnTemplateChanged(oldTemplate, newTemplate);
            try
            {
                // Restores the scroll position only if one was recorded; at 0,0 there is nothing
                // to restore.
                if (_verticalOffset != 0 || _horizontalOffset != 0)
                {
                    this.ScrollToVerticalOffset(_verticalOffset);
                    this.ScrollToHorizontalOffset(_horizontalOffset);
                }
            }
            catch
            {
                // nop
            }
        }
        #endregion

        #region OnScrollChanged
        /// <summary>
        /// Compute the value of the scrolling diameter of the mouse wheel
        /// </summary>
        /// <param name="e"></param>
        protected override void OnScrollChanged(ScrollChangedEventArgs e)
        {
            // Delay in milliseconds between checks of whether the pointer has left the track.
            double leaveCheckDelay = 3000.0;
            this._verticalOffset = e.VerticalOffset;
            this._horizontalOffset = e.HorizontalOffset;
            base.OnScrollChanged(e);
            try
            {
                // A change on both axes is handled as vertical only, and a scroll with no change
                // on either axis returns early.
                bool isVertical = e.VerticalChange != 0;
                if (!isVertical && e.HorizontalChange == 0)
                {
                    return;
                }
                string name = isVertical ? "PART_VerticalScrollBar" : "PART_HorizontalScrollBar";
                // The scroll bar is looked up in this viewer's template, then the track in the
                // scroll bar's own template. If the scroll bar part is missing, the next line
                // throws and the catch below ends the method silently.
                Control control = this.Template.FindName(name, this) as Control;
                ControlTemplate template = control.Template;
                Track track = template.FindName("PART_Track", control) as Track;
                if (track == null)
                {
                    return;
                }
                string mouseDownKey = isVertical ? "MouseDownStoryBoardVertical" : "MouseDownStoryBoardHorizontal";
                string mouseLeaveKey = isVertical ? "MouseLeaveStoryBoardVertical" : "MouseLeaveStoryBoardHorizontal";
                Storyboard mouseDownStoryboard = template.Resources[mouseDownKey] as Storyboard;
                Storyboard mouseLeaveStoryboard = template.Resources[mouseLeaveKey] as Storyboard;
                // Storyboards play only while the pointer is over the track; a scroll caused some
                // other way, such as by the wheel with the pointer elsewhere, changes no visuals.
                if (track.FindName("thumb") != null && track.IsMouseOver)
                {
                    track.BeginStoryboard(mouseDownStoryboard);
                    // The previous handler is replaced, and the timer stops once the leave
                    // storyboard has played.
                    this._timer.Tick -= this._timerTick;
                    this._timerTick = delegate (object s, EventArgs e2)
                    {
                        if (!track.IsMouseOver && track.FindName("thumb") != null)
                        {
                            track.BeginStoryboard(mouseLeaveStoryboard);
                            this._timer.Stop();
                        }
                    };
                    this._timer.Tick += this._timerTick;
                    this._timer.Interval = TimeSpan.FromMilliseconds(leaveCheckDelay);
                    // Stopping before starting resets the countdown, so the first check always
                    // falls a full 3 seconds after the most recent scroll.
                    this._timer.Stop();
                    this._timer.Start();
                }
            }
            catch
            {
                // nop
            }
        }
        #endregion

        #region OnMouseWheel
        /// <summary>
        /// override the mouse wheel event, and calculate the scroll distance
        /// </summary>
        /// <param name="mouseWheelEventArgs"></param>
        protected override void OnMouseWheel(MouseWheelEventArgs mouseWheelEventArgs)
        {
            // With wheel input disabled, the method returns without touching Handled, leaving the
            // event to whatever handles it further along the route.
            if (!CanMouseWheel)
                return;
            if (!IsInertiaEnabled)
            {
                if (Orientation == Orientation.Vertical)
                {
                    base.OnMouseWheel(mouseWheelEventArgs);
                }
                else
                {
                    // Without inertia, horizontal scrolling jumps at once. For example, at offset
                    // 200 with ScrollDiv 1, a notch with Delta +120 gives 200 - 120 = 80, clamped
                    // to [0, ScrollableWidth]. Setting CurrentHorizontalOffset triggers the
                    // callback that scrolls.
                    _totalHorizontalOffset = this.HorizontalOffset;
                    CurrentHorizontalOffset = HorizontalOffset;

                    _totalHorizontalOffset = Math.Min(Math.Max(0.0, _totalHorizontalOffset - mouseWheelEventArgs.Delta / ScrollDiv), ScrollableWidth);
                    CurrentHorizontalOffset = _totalHorizontalOffset;
                }
            }
            else
            {
                if (Orientation == Orientation.Vertical)
                {
                    // A new gesture starts from the live offset, but while an animation is still
                    // running, the pending target is kept so notches add up.
                    if (!_isRunning)
                    {
                        _totalVerticalOffset = this.VerticalOffset;
                        CurrentVerticalOffset = VerticalOffset;
                    }

                    // For example, from offset 0 with ScrollableHeight 1000, three quick notches
                    // of Delta -120 make the target 120, then 240, then 360. Each notch starts a
                    // 500 ms animation toward the new target, and a notch of Delta +120 at offset
                    // 0 stays clamped at 0.
                    _totalVerticalOffset = Math.Min(Math.Max(0.0, _totalVerticalOffset - mouseWheelEventArgs.Delta / ScrollDiv), this.ScrollableHeight);
                    ScrollToVerticalOffsetInternal(_totalVerticalOffset, 500);
                }
                else
                {
                    if (!_isRunning)
                    {
                        _totalHorizontalOffset = this.HorizontalOffset;
                        CurrentHorizontalOffset = HorizontalOffset;
                    }

                    _totalHorizontalOffset = Math.Min(Math.Max(0.0, _totalHorizontalOffset - mouseWheelEventArgs.Delta / ScrollDiv), this.ScrollableWidth);
                    ScrollToHorizontalOffsetInternal(_totalHorizontalOffset, 500);
                }
            }

            #region Transfer mouse wheel events to the upper level

            // Only vertical scrolling passes the event on. The check reads VerticalOffset as it
            // stands now, which during an inertia animation is the position before this notch
            // takes effect. The 0.5 margin absorbs fractional offsets at the ends.
            if (Orientation == Orientation.Vertical)
            {
                // Wheeling up (positive Delta) at the top, or down at the bottom, leaves the event
                // unhandled so an enclosing element can scroll instead.
                if (VerticalOffset < 0.5 && mouseWheelEventArgs.Delta > 0 || ViewportHeight + VerticalOffset > ExtentHeight - 0.5 && mouseWheelEventArgs.Delta < 0)
                {
                    mouseWheelEventArgs.Handled = false;
                    return;
                }

                mouseWheelEventArgs.Handled = true;
            }

            #endregion
        }
        #endregion

        #region HitTestCore
        /// <summary>
        /// Make ScrollViewer can pass mouse input.
        /// </summary>
        protected override HitTestResult HitTestCore(System.Windows.Media.PointHitTestParameters hitTestParameters)
        {
            // Returning null means no hit is reported for this viewer itself, so pointer input
            // over it reaches whatever lies beneath; children are hit-tested separately.
            if (IsPenetrating)
                return null;
            return base.HitTestCore(hitTestParameters);
        }
        #endregion

        #region ScrollToXXXOffsetInternal
        /// <summary>
        /// Inertia Transitioning Rolls to Specify a VerticalOffset Location
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="milliseconds"></param>
        internal void ScrollToVerticalOffsetInternal(double offset, double milliseconds = 500)
        {
            // Animates the proxy property toward offset over the given duration with a cubic
            // ease-out, so movement starts fast and slows near the target.
            var doubleAnimation = new DoubleAnimation(offset, new Duration(TimeSpan.FromMilliseconds(milliseconds)));
            doubleAnimation.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut };
            // Stop releases the animated value on completion. The Completed handler writes the
            // final offset as a local value so the position does not fall back; an animation that
            // a later notch has retargeted leaves that to the later one.
            doubleAnimation.FillBehavior = FillBehavior.Stop;
            doubleAnimation.Completed += delegate (object s, EventArgs e1)
            {
                // An animation whose target has since been replaced by a newer notch leaves the
                // final value and the running flag to the newest animation.
                if (offset != _totalVerticalOffset) return;
                CurrentVerticalOffset = offset;
                _isRunning = false;
            };
            _isRunning = true;
            // Compose lets the new animation take over smoothly from the one in progress instead
            // of cutting it off at its current value.
            this.BeginAnimation(CurrentVerticalOffsetProperty, doubleAnimation, HandoffBehavior.Compose);
        }

        /// <summary>
        /// Inertia transfer to specify horizontal offset location
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="milliseconds"></param>
        internal void ScrollToHorizontalOffsetInternal(double offset, double milliseconds = 500)
        {
            var doubleAnimation = new DoubleAnimation(offset, new Duration(TimeSpan.FromMilliseconds(milliseconds)));
            doubleAnimation.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut };
            doubleAnimation.FillBehavior = FillBehavior.Stop;
            doubleAnimation.Completed += delegate (object s, EventArgs e1)
            {
                if (offset != _totalHorizontalOffset) return;
                CurrentHorizontalOffset = offset;
                _isRunning = false;
            };
            _isRunning = true;
            this.BeginAnimation(CurrentHorizontalOffsetProperty, doubleAnimation, HandoffBehavior.Compose);
        }
        #endregion

        /// <summary>
        /// Chooses which axis the wheel drives. It defaults to Vertical, and only vertical
        /// scrolling passes edge wheel events to an outer element.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = System.Windows.DependencyProperty.Register("Orientation", typeof(Orientation), typeof(System.Windows.Controls.ScrollViewer), new PropertyMetadata(Orientation.Vertical));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static readonly DependencyProperty CanMouseWheelProperty = System.Windows.DependencyProperty.Register("CanMouseWheel", typeof(bool), typeof(System.Windows.Controls.ScrollViewer), new PropertyMetadata(true));

        public bool CanMouseWheel
        {
            get { return (bool)GetValue(CanMouseWheelProperty); }
            set { SetValue(CanMouseWheelProperty, value); }
        }


        /// <summary>
        /// Inertia is on by default; when it is off, vertical wheel input goes to the base
        /// ScrollViewer behavior.
        /// </summary>
        public static readonly DependencyProperty IsInertiaEnabledProperty = DependencyProperty.RegisterAttached("IsInertiaEnabled", typeof(bool), typeof(System.Windows.Controls.ScrollViewer), new PropertyMetadata(true));

        public bool IsInertiaEnabled
        {
            get { return (bool)GetValue(IsInertiaEnabledProperty); }
            set { SetValue(IsInertiaEnabledProperty, value); }
        }

        /// <summary>
        /// When true, HitTestCore reports no hit for the viewer itself.
        /// </summary>
        public static readonly DependencyProperty IsPenetratingProperty = DependencyProperty.RegisterAttached("IsPenetrating", typeof(bool), typeof(System.Windows.Controls.ScrollViewer), new PropertyMetadata(false));

        public bool IsPenetrating
        {
            get { return (bool)GetValue(IsPenetratingProperty); }
            set { SetValue(IsPenetratingProperty, value); }
        }

        #region DependencyProperty

        internal static readonly DependencyProperty CurrentVerticalOffsetProperty =
            System.Windows.DependencyProperty.Register("CurrentVerticalOffset", typeof(double), typeof(System.Windows.Controls.ScrollViewer),
                new PropertyMetadata(0.0, OnCurrentVerticalOffsetChanged));

        internal double CurrentVerticalOffset
        {
            get { return (double)GetValue(CurrentVerticalOffsetProperty); }
            set { SetValue(CurrentVerticalOffsetProperty, value); }
        }

        /// <summary>
        /// Runs on every change of the proxy, so an animation scrolls the viewer frame by frame.
        /// Objects that are not a ScrollViewer, or values that are not double, are ignored.
        /// </summary>
        private static void OnCurrentVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewer scrollViewer = d as ScrollViewer;
            if (scrollViewer != null)
            {
                if (e.NewValue is double offset)
                {
                    scrollViewer.ScrollToVerticalOffset(offset);
                }
            }
        }

        /// <summary>
        /// Horizontal counterpart of CurrentVerticalOffset, forwarding each value to
        /// ScrollToHorizontalOffset.
        /// </summary>
        internal static readonly DependencyProperty CurrentHorizontalOffsetProperty =
        System.Windows.DependencyProperty.Register("CurrentHorizontalOffset", typeof(double), typeof(System.Windows.Controls.ScrollViewer),
            new PropertyMetadata(0.0, OnCurrentHorizontalOffsetChanged));

        internal double CurrentHorizontalOffset
        {
            get { return (double)GetValue(CurrentHorizontalOffsetProperty); }
            set { SetValue(CurrentHorizontalOffsetProperty, value); }
        }

        private static void OnCurrentHorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewer scrollViewer = d as ScrollViewer;
            if (scrollViewer != null)
            {
                if (e.NewValue is double offset)
                {
                    scrollViewer.ScrollToHorizontalOffset(offset);
                }
            }
        }
        #endregion

        /// <summary>
        /// One timer is shared by both scroll bars. _timerTick keeps the current handler so it can
        /// be detached before a new one is attached, which prevents stale handlers from piling up.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();
        private EventHandler _timerTick;

        /// <summary>
        /// Divisor applied to the wheel Delta. At 1, a notch of 120 moves 120 units; at 2, it moves
        /// 60. At 0, any nonzero notch moves straight to the nearest end.
        /// </summary>
        public double ScrollDiv = 1;
    }
}
