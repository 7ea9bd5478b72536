/*
 * Contract for starting processes, opening a path in the file explorer, and finding processes
 * locally or by machine name. It can also kill processes by id or name and wait for them by id.
 * Found processes are returned as IProcessInformation, which is disposable.
 */
using System.Collections.Generic;

namespace Torrovio.Shared
{
    public interface IProcessService
    {
        IProcessInformation StartProcess(string fileName);
        IProcessInformation StartProcess(string fileName, string arguments);
        /// <summary>
        /// ProcessStartInformation lets the caller choose whether a window is shown and whether
        /// shell execution is used.
        /// </summary>
        IProcessInformation StartProcess(string fileName, string arguments, ProcessStartInformation startInformation);
        void OpenInFileExplorer(string path);
        void OpenInFileExplorer(string path, bool selectItem);

        IProcessInformation GetProcessById(int processId);
        IProcessInformation GetProcessById(string machineName, int processId);
        IEnumerable<IProcessInformation> GetProcesses();
        IEnumerable<IProcessInformation> GetProcesses(string machineName);
        IEnumerable<IProcessInformation> GetProcessesByName(string processName);
        IEnumerable<IProcessInformation> GetProcessesByName(string machineName, string processName);
        IProcessInformation GetCurrentProcess();

        void KillProcess(int processId);
        void KillProcess(string processName);

        void WaitForExit(int processId);
        /// <summary>
        /// The timed overload returns a bool, while the untimed one returns nothing.
        /// </summary>
        bool WaitForExit(int processId, int timeoutMilliseconds);
    }
}
