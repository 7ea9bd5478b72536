namespace Torrovio.Diagnostics.Common.Services.Utilities.Process;

/// <summary>
/// The process service's monitor that captures memory dumps of processes that crash on startup.
/// </summary>
public interface IProcessMonitorUtility : IDiagnosticsUtility
{
}
