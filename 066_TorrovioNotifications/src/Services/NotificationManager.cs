/*
 * Keeps a stack of notification windows anchored to a host window, or to the screen when there is
 * no host or the host is minimized. ShowNotification opens a NotificationWindow through the dialog
 * service, wraps it in a container and records its starting width. It then gives all windows a
 * common width and restacks them. The host's move, resize and state events, and each
 * notification's Closed event, trigger the same restack, so every step reads the list
 * mNotifications. mCloseLock keeps a window's close from changing that list while
 * ClearNotifications is closing windows.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Notifications.Models;
using Torrovio.Notifications.UI.Windows;
using Torrovio.RaltaRix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Torrovio.Notifications.Services
{
    [Service(typeof(INotificationManager), ServiceType.Design)]
    public class NotificationManager : INotificationManager
    {
        private readonly IDialogService mDialogService;
        private readonly INotificationWindowManagementService mNotificationWindowManagementService;
        private readonly IWindowContainerFactory mWindowContainerFactory;
        private IWindowContainer mHostWindow;
        /// <summary>
        /// Distance kept above the anchor's bottom edge; it is doubled when anchoring to the
        /// screen.
        /// </summary>
        private const int VERTICAL_BOTTOM_OFFSET = 40;
        private readonly List<NotificationContainerModel> mNotifications = new List<NotificationContainerModel>();
        private readonly object mCloseLock = new object();

        public NotificationManager(IDialogService dialogService, INotificationWindowManagementService notificationWindowManagementService, IWindowContainerFactory windowContainerFactory)
        {
            mDialogService = dialogService;
            mNotificationWindowManagementService = notificationWindowManagementService;
            mWindowContainerFactory = windowContainerFactory;
        }
        public void Dispose()
        {
            ClearNotifications();
            ClearHostWindow();
        }
        public IEnumerable<NotificationContainerModel> Notifications => mNotifications;

        public Window HostWindow
        {
            get => mHostWindow.NativeWindow;
            set
            {
                // Unhooks the previous host's events first, so a replaced host no longer moves the
                // stack; a null value leaves the stack anchored to the screen.
                ClearHostWindow();

                if (value is not null)
                {
                    mHostWindow = mWindowContainerFactory.CreateContainer(value);
                    mHostWindow.LocationChanged += HostWindow_LocationChanged;
                    mHostWindow.SizeChanged += HostWindow_SizeChanged;
                    mHostWindow.StateChanged += HostWindow_StateChanged;
                }
                // Restacks at once so existing notifications move to the new anchor.
                UpdateAnchorPosition();
            }
        }

        public void ShowNotification(NotificationModel notification)
        {
            if (notification == null)
                throw new ArgumentNullException(nameof(notification));

            // The model is passed to the window as its argument, with a Topmost entry of true
            // alongside it.
            var window = mDialogService.ShowWindow<NotificationWindow>(notification, new Dictionary<string, object>() { { "Topmost", true } });
            var container = mWindowContainerFactory.CreateContainer(window);
            // Closed is forwarded to the native window, so the handler later receives the native
            // Window as sender.
            container.Closed += Notification_Closed;
            mNotifications.Add(new NotificationContainerModel(container));
            // Sizing runs before positioning because positions are computed from each window's
            // ActualWidth and ActualHeight.
            UpdateNotificationSize();
            UpdateAnchorPosition();
        }

        public void ClearNotifications()
        {
            lock (mCloseLock)
            {
                // Each Closed handler is removed before Close, so closing here does not re-enter
                // Notification_Closed and change the list being enumerated; the list is emptied
                // once afterwards.
                foreach (var notification in Notifications)
                {
                    notification.Window.Closed -= Notification_Closed;
                    notification.Window.Close();
                }
                mNotifications.Clear();
            }
        }

        private void ClearHostWindow()
        {
            if (mHostWindow == null)
                return;

            mHostWindow.LocationChanged -= HostWindow_LocationChanged;
            mHostWindow.SizeChanged -= HostWindow_SizeChanged;
            mHostWindow.StateChanged -= HostWindow_StateChanged;
            mHostWindow = null;
        }

        private void Notification_Closed(object sender, EventArgs e)
        {
            var window = sender as Window;
            lock (mCloseLock)
            {
                // Matches on the native window, since WindowContainer passes the native window's
                // Closed event through unchanged.
                var notification = Notifications.First(f => f.Window.NativeWindow == window);
                notification.Window.Closed -= Notification_Closed;
                mNotifications.Remove(notification);
            }
            // The remaining windows can take a new common width and move down to fill the gap.
            UpdateNotificationSize();
            UpdateAnchorPosition();
        }

        private void HostWindow_StateChanged(object sender, EventArgs e)
        {
            UpdateAnchorPosition();
        }

        private void HostWindow_LocationChanged(object sender, EventArgs e)
        {
            UpdateAnchorPosition();
        }

        private void HostWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateAnchorPosition();
        }

        private void UpdateAnchorPosition()
        {
            double left, top;

            if (mHostWindow == null ||
                mHostWindow.WindowState == WindowState.Minimized)
            {
                // Position relative to the screen.
                var screenRectangle = mNotificationWindowManagementService.GetScreenRectangle();
                left = screenRectangle.Left + screenRectangle.Width / 2;
                // Example: a 1920 by 1080 screen at 0,0 gives an anchor at left 960, top 1000.
                top = screenRectangle.Top + screenRectangle.Height - 2 * VERTICAL_BOTTOM_OFFSET;
            }
            else
            {
                // Position relative to the main window.
                left = mHostWindow.Left + mHostWindow.ActualWidth / 2;
                // Example: a host at Left 100, Top 50 that is 800 wide and 600 high gives an
                // anchor at left 500, top 610.
                top = mHostWindow.Top + mHostWindow.ActualHeight - VERTICAL_BOTTOM_OFFSET;
            }
            // Each window is centred on the anchor and stacked upward in list order, oldest
            // lowest; under the anchor above, a 300 by 60 window gets Left 350, Top 550, and the
            // next window's bottom edge sits at 550.
            foreach (var notification in Notifications)
            {
                notification.Window.Left = left - notification.Window.ActualWidth / 2;
                notification.Window.Top = top - notification.Window.ActualHeight;
                top -= notification.Window.ActualHeight;
            }
        }

        /// <summary>
        /// Makes every notification as wide as the widest starting width: the widest ones size to
        /// content, and the others size only their height and take that width. Example: starting
        /// widths 300 and 250 leave the first sizing to content and set the second to 300; an empty
        /// list changes nothing.
        /// </summary>
        private void UpdateNotificationSize()
        {
            var maxWidth = -1.0;
            foreach (var notification in Notifications)
            {
                if (notification.InitialWidth > maxWidth)
                    maxWidth = notification.InitialWidth;
            }

            foreach (var notification in Notifications)
            {
                if (notification.InitialWidth == maxWidth)
                    notification.Window.SizeToContent = SizeToContent.WidthAndHeight;
                else
                {
                    notification.Window.SizeToContent = SizeToContent.Height;
                    notification.Window.Width = maxWidth;
                }
            }
        }
    }
}
