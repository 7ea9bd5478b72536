/*
 * Repositions the quick-add window once it has loaded so that it lines up with the vertical centre
 * of its search box. If the window's bottom lies above the owner window's height, the window is
 * moved up by that centre offset. Otherwise it is placed relative to the mouse cursor, but only
 * when that position keeps it within the owner's height.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;
using Torrovio.Core.UI.Controls;
using Torrovio.Studio.UI.Controls;
using Torrovio.Studio.UI.Extensions;
using WPF = System.Windows.Forms;
using System.Windows.Media;

namespace Torrovio.QuickAdd.UI.Behaviors
{
    public class QuickAddWindowBehavior : Behavior<TorrovioWindow>
    {
        protected override void OnAttached()
        {
            AssociatedObject.Loaded += OnWindowLoaded;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.Loaded -= OnWindowLoaded;
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            var searchBox = AssociatedObject?.FindChildByType<TorrovioSearchBox>();

            if (searchBox == null)
                return;

            var searchBoxPosition = searchBox.TransformToVisual(AssociatedObject).Transform(new Point(0, 0));
            // Offset from the window top to the middle of the search box. For example, a box at Y
            // 40 with Height 30 gives 55, so a window at Top 300 moves to 245.
            var searchBoxSelectedTab = searchBoxPosition.Y + (searchBox.Height / 2);

            // Nullable: with no Owner, the comparisons below are false and the window keeps its
            // position.
            var primaryScreenHeight = AssociatedObject?.Owner?.ActualHeight;

            if (AssociatedObject.Top + AssociatedObject.ActualHeight < primaryScreenHeight)
            {
                AssociatedObject.Top -= searchBoxSelectedTab;
            }
            else if (IsMousePositionRequired(AssociatedObject, WPF.Cursor.Position.Y - searchBoxSelectedTab))
            {
                // Subtracting the offset from the cursor's Y puts the search box centre at the
                // cursor's height.
                AssociatedObject.Top = WPF.Cursor.Position.Y - searchBoxSelectedTab;
            }
        }

        /// <returns> true:  mouse position to be taken as QuickAdd Top and saved position is out of bounds</returns> 
        /// <returns> false: otherwise </returns>
        private bool IsMousePositionRequired(TorrovioWindow window, double relativeTop)
        {
            // True only if the current bottom reaches the owner's height and the proposed top
            // would bring the bottom below it; a null Owner makes both comparisons false.
            var currentWindowBottomHeight = window.Top + window.ActualHeight;
            var primaryScreenHeight = window?.Owner?.ActualHeight;
            if (currentWindowBottomHeight >= primaryScreenHeight)
            {
                var relativeWindowBottomHeight = relativeTop + window.ActualHeight;
                return relativeWindowBottomHeight < window?.Owner?.ActualHeight;
            }
            return false;
        }
    }
}
