using System;
using System.Collections.Generic;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    /// <summary>
    /// Win32 window queries used by the browser helpers
    /// </summary>
    public static class Win32Helper
    {
        /// <summary>
        /// Gets the handles of the top-level windows on the desktop
        /// </summary>
        /// <param name="visibleOnly">Whether only visible windows are returned</param>
        /// <returns>The top-level window handles, in z-order</returns>
        public static ICollection<IntPtr> GetTopLevelWindows(bool visibleOnly)
        {
            List<IntPtr> windows = new List<IntPtr>();
            User.EnumWindows(delegate (IntPtr hwnd, int lParam)
            {
                if (!visibleOnly || User.IsWindowVisible(hwnd))
                {
                    windows.Add(hwnd);
                }

                return true;
            }, 0);

            return windows;
        }
    }
}
