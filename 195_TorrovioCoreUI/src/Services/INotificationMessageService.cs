using System;

namespace Torrovio.Core.UI.Services
{
    /// <summary>
    /// Shows short notifications over the main window (or over the topmost window) that close by themselves
    /// after a while, or when the user closes them.
    /// </summary>
    public interface INotificationMessageService : IDisposable
    {
        void ShowNotification(string message);

        void ShowNotification(string message, int showMilliseconds);

        void ShowNotification(string message, bool topMost);

        void ShowNotification(string message, int showMilliseconds, bool topMost);

        /// <summary>
        /// Shows a notification that stays until the user closes it; then <paramref name="closeAction"/> runs.
        /// </summary>
        void ShowNotification(string message, Action closeAction, bool topMost);

        void ClearNotifications();
    }
}
