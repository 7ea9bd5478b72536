namespace Torrovio.Studio.Plugin.Services;

/// <summary>
/// The service key of the monitor that watches the workspace's X-ray items; it starts with the studio (IStartupInitialization).
/// </summary>
public interface IXrayWorkspaceMonitor
{
}
