using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TelroLia.Element
{
    /// <summary>
    /// Simple panel to let the child windows overlapping inside.
    /// </summary>
    public class SimplePanel : Panel
    {
        /// <summary>
        /// Measures every child with the given constraint.
        /// The value returned is the desired size for the control: the width and height
        /// of the largest child.
        /// </summary>
        /// <param name="constraint">
        /// The size available to the children.
        /// </param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // Starts at 0x0, so a panel with no children asks for no space.
            Size size = new Size();

            foreach (UIElement child in this.InternalChildren)
            {
                if (child != null)
                {
                    // Every child gets the whole constraint, not a share, because all children
                    // overlap.
                    child.Measure(constraint);
                    size.Width = Math.Max(size.Width, child.DesiredSize.Width);
                    size.Height = Math.Max(size.Height, child.DesiredSize.Height);
                }
            }

            return size;
        }

        /// <summary>
        /// Children (child controls) and position them in the available space.
        /// </summary>
        /// <param name="arrangeSize"></param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            foreach (UIElement child in this.InternalChildren)
            {
                // Every child gets the same full rectangle at the origin. Children later in
                // InternalChildren draw on top unless ZIndex is set.
                child?.Arrange(new Rect(arrangeSize));
            }

            return arrangeSize;
        }
    }
}
