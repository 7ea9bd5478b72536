namespace Torrovio.Studio.Plugin.Services;

/// <summary>
/// The service key of the monitor that watches the workspace for assisted sign-on items; it starts with the studio (IStartupInitialization).
/// </summary>
public interface IAssistedSignOnMonitor
{
}
