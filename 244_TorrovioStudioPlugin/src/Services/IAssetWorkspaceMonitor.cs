namespace Torrovio.Studio.Plugin.Services;

/// <summary>
/// The service key of the monitor that watches the workspace's assets and tells when one is replaced or cleaned up; it starts with the studio (IStartupInitialization).
/// </summary>
public interface IAssetWorkspaceMonitor
{
}
