namespace Torrovio.Diagnostics.Common.Services.Utilities.Process;

/// <summary>
/// The process service's utility that captures memory dumps of processes whose performance degrades over time.
/// </summary>
public interface IProcessPerformanceUtility : IDiagnosticsUtility
{
}
