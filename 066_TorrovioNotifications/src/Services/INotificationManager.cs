/*
 * Defines a manager that shows notifications around a host window, lists the open ones and clears
 * them all.
 */
using Torrovio.Notifications.Models;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Torrovio.Notifications.Services
{
    public interface INotificationManager : IDisposable
    {
        IEnumerable<NotificationContainerModel> Notifications { get; }
        Window HostWindow { get; set; }

        void ShowNotification(NotificationModel notification);
        void ClearNotifications();
    }
}
