/*
 * Adds the WS_EX_TRANSPARENT extended style to the attached window's native handle. This is done
 * in SourceInitialized because WPF has created the handle by then. The handler is hooked on attach
 * and removed on detach.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Xaml.Behaviors;
using RaltaRix.Interop.External.Windows;

namespace Torrovio.Applications.Recording.UI.Behaviors
{
    public class WindowTransparentBehavior : Behavior<Window>
    {
        protected override void OnAttached()
        {
            AssociatedObject.SourceInitialized += AssociatedObject_SourceInitialized;
            base.OnAttached();
        }
        protected override void OnDetaching()
        {
            AssociatedObject.SourceInitialized -= AssociatedObject_SourceInitialized;
            base.OnDetaching();
        }

        private void AssociatedObject_SourceInitialized(object sender, EventArgs e)
        {
            // Ignores events raised by anything other than a Window.
            if (!(sender is Window w))
            {
                return;
            }

            var windowInteropHelper = new WindowInteropHelper(w);
            var hWnd = windowInteropHelper.Handle;
            // Logs the tick count together with the window and owner handles in hexadecimal for
            // tracing.
            Trace.WriteLine($"{Environment.TickCount} WindowTransparentBehaviorA:{windowInteropHelper.Handle.ToInt64():X} {windowInteropHelper.Owner.ToInt64():X}");

            //Extend window style
            const int GWL_EXSTYLE = -20;
            //https://learn.microsoft.com/en-us/windows/win32/winmsg/extended-window-styles?redirectedfrom=MSDN
            const int WS_EX_TRANSPARENT = 0x00000020;
            // Reads the current extended style and ORs the flag into it, so the style bits WPF
            // already set are kept.
            var extendedStyle = User.GetWindowLong(hWnd, GWL_EXSTYLE);
            User.SetWindowLong(hWnd, GWL_EXSTYLE, extendedStyle | WS_EX_TRANSPARENT);
        }
    }
}
