namespace Torrovio.AI.Design.Services
{
    using System;

    using Torrovio.RaltaRix;

    /// <summary>
    /// Holds how Buddy gets its answers and tells when that changes.
    /// </summary>
    public interface IBuddyConnectionService
    {
        BuddyConnectionMode ConnectionMode { get; }

        event EventHandler<BuddyConnectionMode> ConnectionModeChanged;

        void NotifyConnectionModeChanged(BuddyConnectionMode mode);
    }
}
