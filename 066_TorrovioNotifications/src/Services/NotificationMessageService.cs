/*
 * Routes notification requests to INotificationManager instances resolved from the DI provider.
 * One shared manager is hosted on the main window, and each topmost window gets its own manager on
 * first use. All public ShowNotification overloads fill in defaults and reach one private method,
 * which builds a NotificationModel and hands it to the chosen manager. A topmost window's manager
 * is disposed and dropped when that window closes. Dispose tears down every manager and makes
 * later show calls do nothing, and mWindowDisposeLock keeps a window's Closed handler and Dispose
 * from working on the dictionary at the same time.
 */
using Torrovio.Core.UI.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Notifications.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Torrovio.Notifications.Services
{
    [Service(typeof(INotificationMessageService), ServiceType.Bridge)]
    public class NotificationMessageService : INotificationMessageService
    {
        private readonly IWindowManagementService mWindowManagementService;
        private readonly IDIProvider mDIProvider;
        private INotificationManager mMainNotificationManager;
        private bool mDisposed;

        /// <summary>
        /// Used when no duration is given; it is the milliseconds before a timed close.
        /// </summary>
        protected internal const int DEFAULT_SHOW_TIME = 5000;
        protected internal const int MAX_NOTIFICATIONS = 5;

        private readonly Dictionary<Window, INotificationManager> mTopmostNotificationManagers = new Dictionary<Window, INotificationManager>();
        private readonly object mWindowDisposeLock = new object();

        public NotificationMessageService(IDIProvider diProvider, IWindowManagementService windowManagementService)
        {
            mWindowManagementService = windowManagementService;
            mDIProvider = diProvider;
        }

        public void ShowNotification(string message)
        {
            ShowNotification(message, DEFAULT_SHOW_TIME, false);
        }

        public void ShowNotification(string message, int showMilliseconds)
        {
            ShowNotification(message, showMilliseconds, false);
        }

        public void ShowNotification(string message, bool topMost)
        {
            ShowNotification(message, DEFAULT_SHOW_TIME, topMost);
        }

        public void ShowNotification(string message, int showMilliseconds, bool topMost)
        {
            // Zero is reserved for the close-action overload, where it means no timed close, so
            // the timed overloads cannot ask for it.
            if (showMilliseconds <= 0)
                throw new ArgumentOutOfRangeException(nameof(showMilliseconds));
            ShowNotification(message, showMilliseconds, null, topMost);
        }

        public void ShowNotification(string message, Action closeAction, bool topMost)
        {
            ShowNotification(message: message, showMilliseconds: 0, closeAction: closeAction, topMost: topMost);
        }

        /// <summary>
        /// Closes the windows but keeps the managers and their hosts for later notifications.
        /// </summary>
        public void ClearNotifications()
        {
            mMainNotificationManager?.ClearNotifications();
            foreach (var topmostNotificationManager in mTopmostNotificationManagers)
            {
                topmostNotificationManager.Value.ClearNotifications();
            }
        }

        public void Dispose()
        {
            // A second call returns here; mDisposed is set only after every manager has been
            // released.
            if (mDisposed)
                return;

            lock (mWindowDisposeLock)
            {
                if (mMainNotificationManager != null)
                {
                    mMainNotificationManager.Dispose();
                    mMainNotificationManager = null;
                }

                foreach (var topmostNotificationManager in mTopmostNotificationManagers)
                {
                    // The Closed handler is removed before disposal, so closing the window
                    // afterwards no longer calls back into this service.
                    topmostNotificationManager.Key.Closed -= TopmostWindow_Closed;
                    topmostNotificationManager.Value.Dispose();
                }
                mTopmostNotificationManagers.Clear();
            }

            mDisposed = true;
        }

        private void ShowNotification(string message, int showMilliseconds, Action closeAction, bool topMost)
        {
            // After Dispose, requests are ignored so that no managers are created again.
            if (mDisposed)
                return;

            var manager = GetNotificationManager(topMost);

            manager.ShowNotification(new NotificationModel()
            {
                Message = message,
                ShowMilliseconds = showMilliseconds,
                ManualCloseAction = closeAction
            });
        }

        private INotificationManager GetNotificationManager(bool topmost)
        {
            if (topmost == false)
            {
                // Created on the first non-topmost request and hosted on whichever window is the
                // main window at that moment; later changes of main window are not followed.
                if (mMainNotificationManager == null)
                {
                    mMainNotificationManager = mDIProvider.GetInstance<INotificationManager>();
                    mMainNotificationManager.HostWindow = mWindowManagementService.GetMainWindow();
                }
                return mMainNotificationManager;
            }
            else
            {
                // The topmost window at the time of the call selects the manager; a window seen
                // for the first time gets a new manager and a Closed subscription.
                var window = mWindowManagementService.GetTopMostWindow();
                if (mTopmostNotificationManagers.TryGetValue(window, out var manager))
                    return manager;

                manager = mDIProvider.GetInstance<INotificationManager>();
                manager.HostWindow = window;
                mTopmostNotificationManagers.Add(window, manager);
                window.Closed += TopmostWindow_Closed;
                return manager;
            }
        }

        private void TopmostWindow_Closed(object sender, EventArgs e)
        {
            Window window = sender as Window;
            lock (mWindowDisposeLock)
            {
                // Unsubscribes first; if Dispose has already cleared the dictionary, the lookup
                // fails and nothing else happens.
                window.Closed -= TopmostWindow_Closed;
                if (mTopmostNotificationManagers.TryGetValue(window, out var manager))
                {
                    manager.Dispose();
                    mTopmostNotificationManagers.Remove(window);
                }
            }
        }
    }
}
