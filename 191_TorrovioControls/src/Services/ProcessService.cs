/*
 * Wraps System.Diagnostics.Process and WMI to create, find, start, stop and inspect processes,
 * locally or on a named machine. Most methods validate their arguments and then make one static
 * Process call. The shell-based start overloads set UseShellExecute, while CreateProcessStartInfo
 * clears it. The owner and running-time queries add WMI and start-time logic on top, and only the
 * explorer methods delegate to the injected shared process service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Management;

using Torrovio.RaltaRix;

namespace Torrovio.Controls.Services
{
    /// <summary>
    /// Default implementation of the IProcessService.
    /// </summary>
    [Service(typeof(IProcessService), ServiceType.IntellisenseStatistics, SupportedContainers.All)]
    [ToolboxBitmap(typeof(IProcessService), "ComplexType.ico")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class ProcessService : IProcessService
    {
        /// <summary>
        /// Shared service used only by the explorer methods; every other method calls Process
        /// directly.
        /// </summary>
        private readonly Torrovio.Shared.IProcessService mProcessService;

        /// <summary>
        /// Creates a new instance of the <see cref="ProcessService"/> class.
        /// </summary>
        /// <param name="processService">The process service provider.</param>
        public ProcessService(Torrovio.Shared.IProcessService processService)
        {
            mProcessService = processService;
        }

        /// <summary>
        /// Creates a new <see cref="System.Diagnostics.ProcessStartInfo" /> instance which can be manipulated and give to a
        /// Start Process request.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="workingDirectory">The working directory.</param>
        /// <param name="windowStyle">The window style.</param>
        /// <param name="arguments">The arguments.</param>
        /// <returns></returns>
        public ProcessStartInfo CreateProcessStartInfo(string fileName, string? workingDirectory, ProcessWindowStyle windowStyle, string? arguments)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentNullException(nameof(fileName));

            // UseShellExecute false launches the file directly rather than through shell
            // associations; it is also the precondition for redirecting standard streams if a
            // caller sets that on the returned object.
            var processStartInfo = new ProcessStartInfo(fileName)
            {
                WorkingDirectory = workingDirectory,
                WindowStyle = windowStyle,
                Arguments = arguments,
                UseShellExecute = false
            };
            return processStartInfo;
        }

        /// <summary>
        /// Returns the Process instance of the current process.
        /// </summary>
        /// <returns></returns>
        public Process GetCurrentProcess()
        {
            // Each call returns a new Process object for the current process.
            return Process.GetCurrentProcess();
        }

        /// <summary>
        /// Returns all of the process instances that are currently running on the local machine.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Process> GetProcesses()
        {
            // Returns an array snapshot, so processes that start or exit afterwards are not
            // reflected.
            return Process.GetProcesses();
        }

        /// <summary>
        /// Returns all of the process instances that are currently running on the specified machine.
        /// </summary>
        /// <param name="machineName">Name of the machine.</param>
        /// <returns></returns>
        public IEnumerable<Process> GetProcesses(string machineName)
        {
            // A blank name is rejected before any remote query.
            if (string.IsNullOrWhiteSpace(machineName))
                throw new ArgumentNullException(nameof(machineName));

            return Process.GetProcesses(machineName);
        }

        /// <summary>
        /// Gets the process by id.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns></returns>
        public Process GetProcessById(int processId)
        {
            // Zero and negative ids are rejected before the lookup; an id with no running process
            // makes Process.GetProcessById throw ArgumentException.
            if (processId <= 0)
                throw new ArgumentOutOfRangeException(nameof(processId));

            return Process.GetProcessById(processId);
        }

        /// <summary>
        /// Gets the process by id.
        /// </summary>
        /// <param name="machineName">Name of the machine.</param>
        /// <param name="processId">The process id.</param>
        /// <returns></returns>
        public Process GetProcessById(string machineName, int processId)
        {
            if (string.IsNullOrWhiteSpace(machineName))
                throw new ArgumentNullException(nameof(machineName));

            if (processId <= 0)
                throw new ArgumentOutOfRangeException(nameof(processId));

            // The static API takes the id first and the machine name second, the reverse of this
            // method's parameter order.
            return Process.GetProcessById(processId, machineName);
        }

        /// <summary>
        /// Gets all of the running processes for the specified process name.
        /// </summary>
        /// <param name="processName">Name of the process.</param>
        /// <returns></returns>
        public IEnumerable<Process> GetProcessesByName(string processName)
        {
            if (string.IsNullOrWhiteSpace(processName))
                throw new ArgumentNullException(nameof(processName));

            return Process.GetProcessesByName(processName);
        }

        /// <summary>
        /// Gets all of the running processes for the specified process name on the specified machine.
        /// </summary>
        /// <param name="machineName">Name of the machine.</param>
        /// <param name="processName">Name of the process.</param>
        /// <returns></returns>
        public IEnumerable<Process> GetProcessesByName(string machineName, string processName)
        {
            if (string.IsNullOrWhiteSpace(machineName))
                throw new ArgumentNullException(nameof(machineName));

            if (string.IsNullOrWhiteSpace(processName))
                throw new ArgumentNullException(nameof(processName));

            // The machine name again goes last in the static call.
            return Process.GetProcessesByName(processName, machineName);
        }

        /// <summary>
        /// Kill the process for the specified process id on the local machine.
        /// </summary>
        /// <param name="processId">The process id.</param>
        public void KillProcess(int processId)
        {
            if (processId <= 0)
                throw new ArgumentOutOfRangeException(nameof(processId));

            // Lookup and kill are two separate steps, so a process that exits in between makes one
            // of them throw.
            var process = Process.GetProcessById(processId);
            process.Kill();
        }

        /// <summary>
        /// Kills all of the processes with the specified name.
        /// </summary>
        /// <param name="processName">Name of the processes.</param>
        public void KillProcess(string processName)
        {
            if (string.IsNullOrWhiteSpace(processName))
                throw new ArgumentNullException(nameof(processName));

            // Every process with that name is killed; an exception from one Kill stops the loop
            // and leaves the remaining matches running.
            var processes = Process.GetProcessesByName(processName);
            foreach (var process in processes)
                process.Kill();
        }

        /// <summary>
        /// Starts the process using the default option on the windows shell.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public Process StartProcess(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentNullException(nameof(fileName));

            // Shell execution lets fileName be a document or another registered file type, which
            // its associated program opens.
            var processStartInfo = new ProcessStartInfo
            {
                FileName = fileName,
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Normal
            };
            // Process.Start can return null here when the shell hands the file to an
            // already-running process instead of starting a new one.
            return Process.Start(processStartInfo);
        }

        /// <summary>
        /// Starts the process using the default option on the windows shell.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="arguments">The arguments.</param>
        /// <returns></returns>
        public Process StartProcess(string fileName, string? arguments)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentNullException(nameof(fileName));

            var processStartInfo = new ProcessStartInfo
            {
                FileName = fileName,
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Normal,
                Arguments = arguments
            };
            return Process.Start(processStartInfo);
        }

        /// <summary>
        /// Starts the process.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="arguments">The arguments.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="domain">The domain.</param>
        /// <returns></returns>
        public Process StartProcess(string fileName, string? arguments, string userName, SensitiveData password, string domain)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentNullException(nameof(fileName));

            // Only fileName is validated; userName, domain and password are passed as given, with
            // the Data of password supplying the credential.
            return Process.Start(fileName, arguments, userName, password.Data, domain);
        }

        /// <summary>
        /// Starts the process.
        /// </summary>
        /// <param name="startInfo">The start information.</param>
        /// <returns></returns>
        public Process StartProcess(ProcessStartInfo startInfo)
        {
            if (startInfo == null)
                throw new ArgumentNullException(nameof(startInfo));

            return Process.Start(startInfo);
        }

        /// <summary>
        /// Determines whether the process is running for the specified process name.
        /// </summary>
        /// <param name="processName">Name of the process.</param>
        /// <returns>
        /// true if the process is running, otherwise false
        /// </returns>
        public bool IsProcessRunning(string processName)
        {
            if (string.IsNullOrWhiteSpace(processName))
                throw new ArgumentNullException(nameof(processName));

            // Reuses the name lookup, and Any stops at the first match.
            return GetProcessesByName(processName).Any();
        }

        /// <summary>
        /// Gets the process owner.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns></returns>
        public string GetProcessOwner(int processId)
        {
            if (processId <= 0)
                throw new ArgumentOutOfRangeException(nameof(processId));

            // The id is an int already checked to be positive, so concatenating it into the WQL
            // text adds only digits.
            string query = "Select * From Win32_Process Where ProcessID = " + processId;
            var managementObjectSearcher = new ManagementObjectSearcher(query);
            var processList = managementObjectSearcher.Get();
            foreach (var item in processList)
            {
                var processObject = item as ManagementObject;
                // GetOwner fills this two-slot array as out parameters, with the user name at
                // index 0 and the domain at index 1.
                string[] ownerInfo = new string[2] { string.Empty, string.Empty };
                int outputResult = Convert.ToInt32(processObject.InvokeMethod("GetOwner", ownerInfo));
                if (outputResult == 0)
                    return $"{ownerInfo[1]}\\{ownerInfo[0]}";
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the total amount of time the process has been running for.
        /// </summary>
        /// <param name="processName">Name of the process.</param>
        /// <returns></returns>
        public TimeSpan GetProcessRunningTime(string processName)
        {
            // GetProcessesByName validates the name, so an empty name throws there.
            var runningProcesses = GetProcessesByName(processName);
            TimeSpan processRunningTime = new TimeSpan();
            foreach (var process in runningProcesses)
            {
                try
                {
                    // Returns the age of the first match whose start time can be read; for
                    // example, a process started at 10:00 and read at 10:30 yields 30 minutes.
                    // StartTime is local time, which matches DateTime.Now.
                    processRunningTime = DateTime.Now - process.StartTime;
                    return processRunningTime;
                }
                catch (Win32Exception e)
                {
                    // Skipping unreadable processes lets a later match still supply the answer;
                    // any other native error propagates.
                    if (e.NativeErrorCode == 0x5) //Access Denied
                        continue;
                    else
                        throw;
                }
            }
            // Reached when nothing matches or every match was skipped, and returns a zero
            // TimeSpan.
            return processRunningTime;
        }

        /// <summary>
        /// Opens the specified folder in a explorer window.
        /// </summary>
        /// <param name="path">The path.</param>
        public void OpenInFileExplorer(string path)
        {
            // Only null and empty are rejected here, so a whitespace path reaches the shared
            // service, unlike the whitespace checks elsewhere in this class.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            mProcessService.OpenInFileExplorer(path);
        }

        /// <summary>
        /// Opens the specified folder in a explorer window.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="selectItem">if set to <c>true</c> select the item for the specified path.</param>
        public void OpenInFileExplorer(string path, bool selectItem)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            mProcessService.OpenInFileExplorer(path, selectItem);
        }
    }
}
