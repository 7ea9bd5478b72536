using System.Windows;
using Microsoft.Xaml.Behaviors;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.UI.Controls;
using Point = System.Drawing.Point;
using Rect = System.Windows.Rect;
using Screen = System.Windows.Forms.Screen;

namespace Torrovio.Autopilot.Design.UI.Behaviors;

/// <summary>
/// Behavior that closes the window when it is deactivated and, once loaded,
/// places it at the position requested by its data context, kept within the
/// owner window's bounds on the current screen.
/// </summary>
public class ContextActionWindowPositioningBehavior : Behavior<TorrovioWindow>
{
    // extra gap kept from the right edge when the window would cross it
    const double RIGHT_MARGIN = 150;

    protected override void OnAttached()
    {
        base.OnAttached();
        if(AssociatedObject == null)
        {
            return;
        }

        AssociatedObject.Loaded += OnWindowLoaded;
        AssociatedObject.Deactivated += OnWindowDeactivated;
    }

    private void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribes on first load, so the position is applied only once even if the window
        // loads again.
        AssociatedObject.Loaded -= OnWindowLoaded;

        ApplyManualPosition();
    }

    private void OnWindowDeactivated(object sender, EventArgs e)
    {
        // Unsubscribing first means a second deactivation while the close is pending cannot queue
        // another close.
        AssociatedObject.Deactivated -= OnWindowDeactivated;

        // Closing is queued on the dispatcher instead of running inside the Deactivated handler.
        AssociatedObject.Dispatcher.BeginInvoke(
            new Action(() => AssociatedObject.Close()));
    }

    private void ApplyManualPosition()
    {
        if(AssociatedObject == null ||
           AssociatedObject.DataContext is not ICustomWindowPosition context ||
           context.WindowPosition is not Point windowPosition)
        {
            return;
        }

        // The screen working area is in device pixels and is divided by the DPI scale to get WPF
        // units. For example, at 150% a 1920-pixel-wide area becomes 1280 units wide.
        var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(AssociatedObject);
        var workingArea =
            Screen.FromPoint(windowPosition).WorkingArea;

        // Working area of the screen holding the requested point
        var area = new Rect(
            workingArea.Left / dpi.DpiScaleX,
            workingArea.Top / dpi.DpiScaleY,
            (workingArea.Right - workingArea.Left) / dpi.DpiScaleX,
            (workingArea.Bottom - workingArea.Top) / dpi.DpiScaleY);
        var bounds = area;

        // Narrow the bounds to the owner window when it is visible on that screen
        var owner = AssociatedObject.Owner;
        if(owner != null && owner.WindowState == WindowState.Normal)
        {
            var ownerBounds = new Rect(
                owner.Left,
                owner.Top,
                owner.ActualWidth,
                owner.ActualHeight);
            ownerBounds.Intersect(area);

            if(!ownerBounds.IsEmpty &&
               ownerBounds.Width > 0 &&
               ownerBounds.Height > 0)
            {
                bounds = ownerBounds;
            }
        }

        var desiredLeft = windowPosition.X / dpi.DpiScaleX;
        var top = windowPosition.Y / dpi.DpiScaleY;
        // An Auto (NaN) or non-positive Width falls back to ActualWidth, with a floor of 1.
        var width = Math.Max(
            double.IsNaN(AssociatedObject.Width) || AssociatedObject.Width <= 0
                ? AssociatedObject.ActualWidth
                : AssociatedObject.Width,
            1);
        var height = Math.Max(
            double.IsNaN(AssociatedObject.Height) || AssociatedObject.Height <= 0
                ? AssociatedObject.ActualHeight
                : AssociatedObject.Height,
            1);

        // The requested left stays unless the window would cross the right
        // edge; then it is moved left, keeping a fixed gap
        var maxLeft = bounds.Right - width;
        // With bounds 0..1000 and width 300, maxLeft is 700. A requested left of 800 becomes
        // max(0, 700 - 150) = 550, while 600 is kept as is.
        var left = desiredLeft > maxLeft
            ? Math.Max(bounds.Left, maxLeft - RIGHT_MARGIN)
            : desiredLeft;
        // If the window is wider than the bounds, maxLeft is left of bounds.Left and the outer Max
        // wins. The left edge stays inside and the right edge overflows.
        left = Math.Max(bounds.Left, Math.Min(left, maxLeft));
        top = Math.Max(bounds.Top, Math.Min(top, bounds.Bottom - height));

        AssociatedObject.WindowStartupLocation = WindowStartupLocation.Manual;
        AssociatedObject.Left = left;
        AssociatedObject.Top = top;
    }
}
