using System;
using RaltaRix.Interop.External.Windows;
using System.Runtime.Versioning;
using RaltaRix.Utils;
namespace RaltaRix.Utils
{
    public static class HwndHelper
    {
        /// <summary>
        /// Gets the window text or the caption of a window from a supplied handle
        /// </summary>
        /// <param name="hWnd">The window handle whose text/caption is required</param>
        /// <returns>string; The text/caption of the currnetly show window</returns>
        public static string GetWindowText(IntPtr hWnd)
        {
            int length = global::RaltaRix.Interop.External.Windows.User.GetWindowTextLength(hWnd);
            // GetWindowTextLength leaves out the terminating null, so one extra char is reserved;
            // a length of 5 gives a capacity of 6, and without it the last character would be cut
            // off.
            System.Text.StringBuilder buffer = new System.Text.StringBuilder(length + 1);
            global::RaltaRix.Interop.External.Windows.User.GetWindowText(hWnd, buffer, buffer.Capacity);
            return buffer.ToString();
        }
        /// <summary>
        /// Gets the window text or the caption of a window from a supplied handle
        /// </summary>
        /// <param name="hWnd">The window handle whose text/caption is required</param>
        /// <param name="windowText">The text/caption of the window, or an empty string</param>
        /// <returns>bool; true when the window text was obtained</returns>
        public static bool TryGetWindowText(IntPtr hWnd, out string windowText)
        {
            windowText = string.Empty;
            int length = global::RaltaRix.Interop.External.Windows.User.GetWindowTextLength(hWnd);
            // A zero length skips the read entirely and leaves windowText as the empty string set
            // above.
            if (length > 0)
            {
                System.Text.StringBuilder buffer = new System.Text.StringBuilder(length + 1);
                global::RaltaRix.Interop.External.Windows.User.GetWindowText(hWnd, buffer, buffer.Capacity);
                windowText = buffer.ToString();
            }
            return windowText != null;
        }

        /// <summary>
        /// Gets the classname of the specified window
        /// </summary>
        /// <param name="hwnd">handle </param>
        public static string GetClassName(IntPtr hwnd)
        {
            // The capacity is fixed, so any class name longer than capacity minus one is
            // truncated.
            System.Text.StringBuilder buffer = new System.Text.StringBuilder(257);
            global::RaltaRix.Interop.External.Windows.User.GetClassName(hwnd, buffer, buffer.Capacity);
            return buffer.ToString();
        }

    }


}
