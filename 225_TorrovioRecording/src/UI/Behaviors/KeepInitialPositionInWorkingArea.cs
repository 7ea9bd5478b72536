/*
 * Attached behaviour that keeps a Window inside the working area of the screen it sits on. When
 * the Enabled property changes on a Window, the window's SizeChanged and Unloaded events are
 * hooked. Every size change then clamps Top and Left so the whole window lies within the working
 * area of the screen that holds its top-left corner, and Unloaded removes both handlers again.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Media;

namespace Torrovio.Recording.UI.Behaviors
{
    public static class KeepInitialPositionInWorkingArea
    {
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached(
                "Enabled",
                typeof(bool),
                typeof(KeepInitialPositionInWorkingArea),
                new PropertyMetadata(false, EnabledPropertyChanged));

        [System.Windows.AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        [System.Windows.AttachedPropertyBrowsableForType(typeof(Window))]
        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        private static void EnabledPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is not Window window) return;
            window.SizeChanged += OnSizeChanged;
            window.Unloaded += Unloaded;
        }

        private static void Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is not Window window) return;
            window.SizeChanged -= OnSizeChanged;
            window.Unloaded -= Unloaded;
        }

        private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is not Window window) return;
            CheckBounds(window);
        }

        private static void CheckBounds(Window window)
        {
            var top = window.Top;
            var left = window.Left;

            var newTop = top;
            var newLeft = left;

            // WPF positions are in device-independent units while Screen works in physical pixels,
            // so the corner is scaled up to find the screen and its working area is scaled back
            // down. At a DpiScaleX of 1.5, a Left of 100 probes pixel 150, and a 2880-pixel-wide
            // area becomes 1920 units.
            var dpiScale = VisualTreeHelper.GetDpi(window);
            var screen = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)(left * dpiScale.DpiScaleX), (int)(top * dpiScale.DpiScaleY)));
            var workingArea = screen.WorkingArea;
            var area = new Rect(workingArea.X/dpiScale.DpiScaleX, workingArea.Y/dpiScale.DpiScaleY, workingArea.Width/dpiScale.DpiScaleX, workingArea.Height/dpiScale.DpiScaleY);
            var desktopTop = area.Top;
            var desktopLeft = area.Left;
            var desktopRight = area.Right;
            var desktopBottom = area.Bottom;

            // Bottom and right are clamped before top and left, so a window larger than the area
            // ends up with its top-left edge visible. With an area top of 0, a bottom of 1040 and
            // a height of 1200, newTop goes to -160 and is then raised back to 0.
            if (newTop + window.ActualHeight > desktopBottom)
            {
                newTop = desktopBottom - window.ActualHeight;
            }
            if(newLeft + window.ActualWidth > desktopRight)
            {
                newLeft = desktopRight - window.ActualWidth;
            }
            if (newLeft < desktopLeft)
            {
                newLeft = desktopLeft;
            }
            if(newTop < desktopTop) 
            {
                newTop = desktopTop;
            }
            // Top and Left are written only when the clamped value differs, so a window already in
            // bounds is not repositioned.
            if(top!= newTop)
            {
                window.Top = newTop;
            }
            if (left != newLeft)
            {
                window.Left = newLeft;
            }

        }
    }
}
