namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// Service interface for process-related Windows operations.
/// Provides functionality to capture process dumps and detect hung processes.
/// </summary>
public interface IProcessService : IDiagnosticsService
{
    /// <summary>
    /// Captures a memory dump of the specified process.
    /// </summary>
    /// <param name="processId">The process ID to capture a dump for.</param>
    /// <returns>The path to the generated dump file, or empty string on failure.</returns>
    string CaptureDump(uint processId);

    /// <summary>
    /// Captures memory dumps of all processes with the specified name.
    /// </summary>
    /// <param name="processName">The name of the processes to capture dumps for.</param>
    /// <returns>A list of paths to the generated dump files.</returns>
    List<string> CaptureDump(string processName);

    /// <summary>
    /// Identifies and creates dumps for any hung processes currently running.
    /// </summary>
    /// <returns>A list of paths to the generated dump files for hung processes.</returns>
    List<string> DumpHungProcesses();
}
