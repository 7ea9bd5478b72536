/*
 * Creates, finds, starts and stops processes, on the local machine or on a named one, and opens
 * paths in File Explorer.
 */
using Torrovio.RaltaRix;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torrovio.Controls.Services;

public interface IProcessService
{
    ProcessStartInfo CreateProcessStartInfo(string fileName, string workingDirectory, ProcessWindowStyle windowStyle, string arguments);

    /// <summary>
    /// Process implements IDisposable, so callers that keep the Process objects returned here
    /// should dispose of them when done.
    /// </summary>
    Process GetCurrentProcess();

    IEnumerable<Process> GetProcesses();

    IEnumerable<Process> GetProcesses(string machineName);

    Process GetProcessById(int processId);

    Process GetProcessById(string machineName, int processId);

    IEnumerable<Process> GetProcessesByName(string processName);

    IEnumerable<Process> GetProcessesByName(string machineName, string processName);

    void KillProcess(int processId);

    void KillProcess(string processName);

    Process StartProcess(string fileName);

    Process StartProcess(string fileName, string arguments);

    /// <summary>
    /// The password arrives as SensitiveData rather than as a plain string, while the user name and
    /// domain are plain strings.
    /// </summary>
    Process StartProcess(string fileName, string arguments, string userName, SensitiveData password, string domain);

    Process StartProcess(ProcessStartInfo startInfo);

    bool IsProcessRunning(string processName);

    string GetProcessOwner(int processId);

    System.TimeSpan GetProcessRunningTime(string processName);

    void OpenInFileExplorer(string path);

    void OpenInFileExplorer(string path, bool selectItem);
}
