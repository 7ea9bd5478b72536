using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Torrovio.RaltaRix;

namespace Torrovio.Shared.System.Services
{
    /// <summary>
    /// Processes of this machine (or another's): started, found by id or name, stopped and waited for, each handed
    /// out as an <see cref="IProcessInformation"/>; a file or folder shown in the file explorer.
    /// A process that is not there (by id) gives null.
    /// </summary>
    [Service(typeof(IProcessService), ServiceType.Singleton, SupportedContainers.All)]
    public class ProcessService : IProcessService
    {
        private const string FILE_EXPLORER = "explorer.exe";

        public IProcessInformation StartProcess(string fileName)
        {
            return StartProcess(fileName, null);
        }

        public IProcessInformation StartProcess(string fileName, string arguments)
        {
            return StartProcess(fileName, arguments, new ProcessStartInformation { UseShellExecute = true });
        }

        public IProcessInformation StartProcess(string fileName, string arguments, ProcessStartInformation startInformation)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            startInformation = startInformation ?? new ProcessStartInformation();
            var startInfo = new ProcessStartInfo(fileName, arguments ?? string.Empty)
            {
                UseShellExecute = startInformation.UseShellExecute,
                CreateNoWindow = !startInformation.ShowWindow,
                WindowStyle = startInformation.ShowWindow ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden
            };
            var process = Process.Start(startInfo);
            return process == null ? null : new ProcessInformation(process);
        }

        public void OpenInFileExplorer(string path)
        {
            OpenInFileExplorer(path, false);
        }

        public void OpenInFileExplorer(string path, bool selectItem)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            // The explorer selects the item in its folder, or opens the folder itself.
            var arguments = selectItem ? $"/select,\"{path}\"" : $"\"{(Directory.Exists(path) ? path : Path.GetDirectoryName(path))}\"";
            Process.Start(FILE_EXPLORER, arguments)?.Dispose();
        }

        public IProcessInformation GetProcessById(int processId)
        {
            return GetProcessById(".", processId);
        }

        public IProcessInformation GetProcessById(string machineName, int processId)
        {
            try
            {
                return new ProcessInformation(Process.GetProcessById(processId, machineName));
            }
            catch (ArgumentException)
            {
                // no process of that id runs (any longer)
                return null;
            }
        }

        public IEnumerable<IProcessInformation> GetProcesses()
        {
            return Wrap(Process.GetProcesses());
        }

        public IEnumerable<IProcessInformation> GetProcesses(string machineName)
        {
            return Wrap(Process.GetProcesses(machineName));
        }

        public IEnumerable<IProcessInformation> GetProcessesByName(string processName)
        {
            return Wrap(Process.GetProcessesByName(processName));
        }

        public IEnumerable<IProcessInformation> GetProcessesByName(string machineName, string processName)
        {
            return Wrap(Process.GetProcessesByName(processName, machineName));
        }

        public IProcessInformation GetCurrentProcess()
        {
            return new ProcessInformation(Process.GetCurrentProcess());
        }

        public void KillProcess(int processId)
        {
            using (var process = GetProcessById(processId) as ProcessInformation)
            {
                process?.Kill();
            }
        }

        public void KillProcess(string processName)
        {
            foreach (ProcessInformation process in GetProcessesByName(processName))
            {
                using (process)
                {
                    process.Kill();
                }
            }
        }

        public void WaitForExit(int processId)
        {
            using (var process = GetProcessById(processId) as ProcessInformation)
            {
                process?.WaitForExit(-1);
            }
        }

        public bool WaitForExit(int processId, int timeoutMilliseconds)
        {
            using (var process = GetProcessById(processId) as ProcessInformation)
            {
                return process == null || process.WaitForExit(timeoutMilliseconds);
            }
        }

        private static IEnumerable<IProcessInformation> Wrap(IEnumerable<Process> processes)
        {
            return processes.Select(p => (IProcessInformation)new ProcessInformation(p)).ToList();
        }
    }

    /// <summary>
    /// A process as the process service hands it out.
    /// </summary>
    public class ProcessInformation : IProcessInformation
    {
        private readonly Process mProcess;

        public ProcessInformation(Process process)
        {
            mProcess = process ?? throw new ArgumentNullException(nameof(process));
        }

        public int Id => mProcess.Id;

        public string Name => mProcess.ProcessName;

        public IntPtr Handle => mProcess.Handle;

        public bool HasExited => mProcess.HasExited;

        public IntPtr MainWindowHandle => mProcess.MainWindowHandle;

        public string FileName => mProcess.MainModule?.FileName;

        public bool EnableEvents
        {
            get => mProcess.EnableRaisingEvents;
            set => mProcess.EnableRaisingEvents = value;
        }

        public event EventHandler Exited
        {
            add => mProcess.Exited += value;
            remove => mProcess.Exited -= value;
        }

        internal void Kill()
        {
            if (!mProcess.HasExited)
            {
                mProcess.Kill();
            }
        }

        internal bool WaitForExit(int timeoutMilliseconds)
        {
            return timeoutMilliseconds < 0 ? Wait() : mProcess.WaitForExit(timeoutMilliseconds);
        }

        private bool Wait()
        {
            mProcess.WaitForExit();
            return true;
        }

        public void Dispose()
        {
            mProcess.Dispose();
        }
    }
}
