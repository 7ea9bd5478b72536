using System.Diagnostics;
using Torrovio.Diagnostics.Common.Interfaces;

namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// Finds and inspects the processes of this machine: Torrovio's own and those Torrovio is injected into.
/// </summary>
public interface IApplicationProcessService
{
    /// <summary>
    /// All processes running on this machine.
    /// </summary>
    List<Process> GetRunningProcesses();

    /// <summary>
    /// The process of the given id, or null where none runs.
    /// </summary>
    Process GetProcessById(int processId);

    /// <summary>
    /// The processes of the given name (without extension).
    /// </summary>
    List<Process> GetProcessesByName(string processName);

    /// <summary>
    /// Whether the process of the given id still runs under the given name.
    /// </summary>
    bool IsProcessRunning(int processId, string processName);

    /// <summary>
    /// The process that started the given one, or null where it no longer runs.
    /// </summary>
    Process GetParentProcess(Process process);

    /// <summary>
    /// The processes Torrovio is injected into.
    /// </summary>
    List<IInjectedProcess> GetInjectedProcesses();

    /// <summary>
    /// Whether Torrovio's broker is loaded in the process.
    /// </summary>
    bool IsTorrovioInjected(Process process);

    /// <summary>
    /// Whether the process is Torrovio's Robot Studio.
    /// </summary>
    bool IsTorrovioStudioProcess(Process process);

    /// <summary>
    /// Whether the process is Torrovio's robot runtime.
    /// </summary>
    bool IsTorrovioRuntimeProcess(Process process);

    /// <summary>
    /// Whether the process is one of Torrovio's products.
    /// </summary>
    bool IsTorrovioProductProcess(Process process);

    /// <summary>
    /// Whether the process runs as a 64-bit process.
    /// </summary>
    bool Is64BitProcess(Process process);

    /// <summary>
    /// Whether this process is denied access to the given one.
    /// </summary>
    bool IsAccessDenied(Process process);

    /// <summary>
    /// Whether the exception says that access to a process was denied.
    /// </summary>
    bool IsAccessDeniedException(Exception exception);

    /// <summary>
    /// The modules loaded in the process.
    /// </summary>
    ICollection<Module> ProcessModulesList(Process process);

    /// <summary>
    /// Starts a process.
    /// </summary>
    Process StartProcess(ProcessStartInfo startInfo);
}
