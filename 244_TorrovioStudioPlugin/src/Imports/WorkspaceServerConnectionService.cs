/*
 * Gives the workspace a single view of the server connection by combining two underlying services.
 * Connection state and the Connected and Disconnected events come directly from the server
 * connection service. Configuration state comes from the asset configuration service. These two
 * answers are independent: IsConnected can be true while IsConfigured is false.
 */
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using System;

using OsFrameworkServices = RaltaRix.Services;

namespace Torrovio.Studio.Plugin.Imports;

[Service(typeof(IWorkspaceServerConnectionService), ServiceType.Default, SupportedContainers.Plugin)]
internal class WorkspaceServerConnectionService : IWorkspaceServerConnectionService
{
    private readonly Design.Services.IAssetConfigurationService mAssetConfigurationService;

    private readonly Core.Services.IServerConnectionService mServerConnectionService;

    #region Constructors

    public WorkspaceServerConnectionService(IAssetConfigurationService assetConfigurationService,
        Core.Services.IServerConnectionService serverConnectionService)
    {
        mAssetConfigurationService = assetConfigurationService;
        mServerConnectionService = serverConnectionService;
    }

    #endregion

    #region Public Events

    /// <summary>
    /// Handlers are attached to the server connection service itself, not stored here. Removal
    /// needs the same delegate that was added.
    /// </summary>
    public event EventHandler Connected
    {
        add
        {
            mServerConnectionService.Connected += value;
        }

        remove
        {
            mServerConnectionService.Connected -= value;
        }
    }

    /// <summary>
    /// Unsubscribing forwards to the same underlying event, so this class keeps no handler state of
    /// its own.
    /// </summary>
    public event EventHandler Disconnected
    {
        add
        {
            mServerConnectionService.Disconnected += value;
        }

        remove
        {
            mServerConnectionService.Disconnected -= value;
        }
    }

    #endregion

    #region Public Properties

    public bool IsConnected => mServerConnectionService.IsConnected;

    /// <summary>
    /// Calls the configuration service every time it is read; the answer is not cached.
    /// </summary>
    public bool IsConfigured => mAssetConfigurationService.IsConfigured();

    #endregion
}
