namespace Torrovio.Studio.Plugin.Services;

/// <summary>
/// The service key of the monitor that watches the workspace's items and files; it starts with the studio (IStartupInitialization).
/// </summary>
public interface IWorkspaceMonitor
{
}
