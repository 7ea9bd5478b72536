namespace Torrovio.AI.Design.Services
{
    using System;

    using Torrovio.RaltaRix;

    /// <summary>
    /// Holds how Buddy gets its answers (the server until a view switches to demo mode) and tells the views when it changes.
    /// </summary>
    [Service(typeof(IBuddyConnectionService), ServiceType.Singleton, SupportedContainers.All)]
    public class BuddyConnectionService : IBuddyConnectionService
    {
        public BuddyConnectionMode ConnectionMode { get; private set; } = BuddyConnectionMode.RMServer;

        public event EventHandler<BuddyConnectionMode> ConnectionModeChanged;

        public void NotifyConnectionModeChanged(BuddyConnectionMode mode)
        {
            ConnectionMode = mode;
            ConnectionModeChanged?.Invoke(this, mode);
        }
    }
}
