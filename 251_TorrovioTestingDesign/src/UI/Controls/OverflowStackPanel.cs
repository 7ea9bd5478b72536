/*
 * A StackPanel that, when its children do not fit the available width, collapses them from the
 * front while always keeping the last child.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torrovio.Testing.Design.UI.Controls
{
    public class OverflowStackPanel : StackPanel
    {
        protected override Size MeasureOverride(Size constraint)
        {
            var remainWidth = 0.0d;
            // Widths are summed from the last child backward. Once the running total, including
            // the current child, reaches the available width, that child is measured again at zero
            // size. With a width of 100 and children of 30, 40 and 50, the 50 and 40 stay (total
            // 90) and the 30 is collapsed (total 120).
            for (var i = InternalChildren.Count - 1; i >= 0; i--)
            {
                InternalChildren[i].Measure(constraint);
                remainWidth += InternalChildren[i].DesiredSize.Width;
                if (i != InternalChildren.Count - 1 && remainWidth >= constraint.Width)
                {
                    InternalChildren[i].Measure(new Size(0.0, 0.0));
                }
            }
            return constraint;
        }
    }
}
