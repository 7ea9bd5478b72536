using System;

namespace Torrovio.Notifications.Services
{
    /// <summary>
    /// Watches the workspace for notifications; started by the container at startup.
    /// </summary>
    public interface INotificationMonitor : IDisposable
    {
    }
}
