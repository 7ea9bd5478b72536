using System;

namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// The workspace's connection to the server: whether one is configured and whether it is up.
    /// </summary>
    public interface IWorkspaceServerConnectionService
    {
        event EventHandler Connected;

        event EventHandler Disconnected;

        bool IsConnected { get; }

        bool IsConfigured { get; }
    }
}
