/*
 * Supplies the screen rectangle for notifications that have no host window. It asks user32 for the
 * desktop window handle, reads that window's rectangle into an Int32Rect and returns it as a WPF
 * Rect.
 */
using Torrovio.RaltaRix;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;

namespace Torrovio.Notifications.Services
{
    [ExcludeFromCodeCoverage]
    [Service(typeof(INotificationWindowManagementService), ServiceType.Design)]
    public class NotificationWindowManagementService : INotificationWindowManagementService
    {
        [DllImport("user32.dll")]
        static extern IntPtr GetDesktopWindow();
        [DllImport("user32.dll")]
        static extern IntPtr GetWindowRect(IntPtr hWnd, ref Int32Rect rect);

        public Rect GetScreenRectangle()
        {
            IntPtr hWnd = GetDesktopWindow();
            Int32Rect rect = new Int32Rect();
            GetWindowRect(hWnd, ref rect);
            return new Rect(rect.X, rect.Y, rect.Width, rect.Height);
        }
    }
}
