/*
 * Implements the RaltaRix Design notification bridge by forwarding each call unchanged to
 * INotificationMessageService. The message-only call reaches the service's default-duration,
 * non-topmost path. The close-action call reaches the path that passes zero milliseconds, so such
 * notifications get no timed close.
 */
using Torrovio.Core.UI.Services;
using Torrovio.RaltaRix;
using System;

namespace Torrovio.Notifications.Services
{
    [Service(typeof(global::RaltaRix.Design.INotificationMessageBridge), ServiceType.Bridge)]
    public class NotificationMessageBridge : global::RaltaRix.Design.INotificationMessageBridge
    {
        private readonly INotificationMessageService mNotificationMessageService;

        public NotificationMessageBridge(INotificationMessageService notificationMessageService)
        {
            mNotificationMessageService = notificationMessageService;
        }

        public void ShowNotification(string message)
        {
            mNotificationMessageService.ShowNotification(message);
        }

        public void ShowNotification(string message, Action closeAction, bool topMost)
        {
            mNotificationMessageService.ShowNotification(message, closeAction, topMost);
        }

        public void ClearNotifications()
        {
            mNotificationMessageService.ClearNotifications();
        }
    }
}
