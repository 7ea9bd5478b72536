// Stands in for Hardcodet.NotifyIcon.Wpf.dll (the WPF tray icon library): a WPF element that shows an icon in
// the notification area. Only what the product calls: the Icon it shows, and Dispose to take it away.
// The icon is shown through Windows Forms' NotifyIcon.
using System;
using System.Windows;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>A tray icon declared as a WPF element.</summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        private System.Windows.Forms.NotifyIcon mNotifyIcon = new System.Windows.Forms.NotifyIcon();

        /// <summary>The icon shown in the tray; setting one makes it visible, null hides it.</summary>
        public System.Drawing.Icon Icon
        {
            get { return mNotifyIcon?.Icon; }
            set
            {
                if (mNotifyIcon == null)
                {
                    return;
                }
                mNotifyIcon.Icon = value;
                mNotifyIcon.Visible = value != null;
            }
        }

        public void Dispose()
        {
            if (mNotifyIcon != null)
            {
                mNotifyIcon.Visible = false;
                mNotifyIcon.Dispose();
                mNotifyIcon = null;
            }
        }
    }
}
