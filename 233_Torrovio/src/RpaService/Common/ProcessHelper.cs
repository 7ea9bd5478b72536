using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;

namespace Torrovio.RpaService.Common
{
    /// <summary>
    /// Finds the processes the RPA service works with in the Windows sessions of this machine: the
    /// user's explorer.exe, the lock screen's LogonUI.exe and the robot runtime.
    /// </summary>
    public static class ProcessHelper
    {
        private const string EXPLORER_PROCESS = "explorer";
        private const string LOCK_SCREEN_PROCESS = "LogonUI";
        private const string LOCAL_DOMAIN = ".";
        private const int LOCK_SCREEN_WAIT_MS = 10 * 1000;
        private const int LOCK_SCREEN_POLL_MS = 500;

        /// <summary>
        /// The explorer.exe of the active console session, or null.
        /// </summary>
        public static Process GetExplorerProcess()
        {
            return GetExplorerProcess(InteropHelper.Kernel32.WTSGetActiveConsoleSessionId());
        }

        /// <summary>
        /// The explorer.exe of the session, or null.
        /// </summary>
        public static Process GetExplorerProcess(int sessionId)
        {
            return GetProcessInSession(EXPLORER_PROCESS, sessionId);
        }

        /// <summary>
        /// The explorer.exe of a session the Windows user is signed in to, or null.
        /// </summary>
        public static Process GetExplorerProcess(string userName, string domain)
        {
            return GetProcessOfUser(EXPLORER_PROCESS, userName, domain);
        }

        /// <summary>
        /// The LogonUI.exe of the session (the active console session when none is given), or null.
        /// </summary>
        /// <param name="waitForProcess">True to wait up to 10 seconds for it to start.</param>
        /// <param name="sessionId">The session.</param>
        public static Process GetLockScreenProcess(bool waitForProcess, int? sessionId)
        {
            int id = sessionId ?? InteropHelper.Kernel32.WTSGetActiveConsoleSessionId();
            DateTime deadline = DateTime.Now.AddMilliseconds(LOCK_SCREEN_WAIT_MS);

            Process process = GetProcessInSession(LOCK_SCREEN_PROCESS, id);
            while (process == null && waitForProcess && DateTime.Now < deadline)
            {
                Thread.Sleep(LOCK_SCREEN_POLL_MS);
                process = GetProcessInSession(LOCK_SCREEN_PROCESS, id);
            }

            return process;
        }

        /// <summary>
        /// The LogonUI.exe of a locked session the Windows user is signed in to, or null.
        /// </summary>
        public static Process GetLockScreenProcess(string userName, string domain)
        {
            return GetProcessOfUser(LOCK_SCREEN_PROCESS, userName, domain);
        }

        /// <summary>
        /// The robot runtime running in the session (in any session when none is given), or null.
        /// </summary>
        public static Process GetRuntimeProcess(int? sessionId = null)
        {
            return GetAllRuntimeProcesses().FirstOrDefault(p => !sessionId.HasValue || p.SessionId == sessionId.Value);
        }

        /// <summary>
        /// Every robot runtime process on this machine, under any of the runtime's process names.
        /// </summary>
        public static IEnumerable<Process> GetAllRuntimeProcesses()
        {
            return RuntimeHelper.RuntimeProcessNames.SelectMany(Process.GetProcessesByName).ToList();
        }

        /// <summary>
        /// The command line the process was started with, or null if it is not found.
        /// </summary>
        public static string GetProcessCommandLine(int processId)
        {
            using (var searcher = new ManagementObjectSearcher($"SELECT CommandLine FROM Win32_Process WHERE ProcessId = {processId}"))
            using (ManagementObjectCollection results = searcher.Get())
            {
                return results.Cast<ManagementBaseObject>().Select(o => o["CommandLine"] as string).FirstOrDefault();
            }
        }

        /// <summary>
        /// Kills the process of this ID and name, with every process it started, children first.
        /// </summary>
        public static void KillTreeByName(int processId, string processName)
        {
            using (var searcher = new ManagementObjectSearcher($"SELECT ProcessId, Name FROM Win32_Process WHERE ParentProcessId = {processId}"))
            using (ManagementObjectCollection children = searcher.Get())
            {
                foreach (ManagementBaseObject child in children)
                {
                    KillTreeByName(Convert.ToInt32(child["ProcessId"]), System.IO.Path.GetFileNameWithoutExtension((string)child["Name"]));
                }
            }

            Process process = Process.GetProcessesByName(processName).FirstOrDefault(p => p.Id == processId);
            if (process != null && !process.HasExited)
            {
                process.Kill();
            }
        }

        /// <summary>
        /// Watches for the next explorer.exe or LogonUI.exe to start, in any session, and calls back once with
        /// its process ID and session ID.
        /// </summary>
        /// <returns>The action that stops watching.</returns>
        public static Action ListenForExplorerOrLogonuiProcessCreation(string operatorId, Action<string, int> onProcessCreated)
        {
            if (onProcessCreated == null)
                throw new ArgumentNullException(nameof(onProcessCreated));

            var watcher = new ManagementEventWatcher(new WqlEventQuery(
                $"SELECT * FROM Win32_ProcessStartTrace WHERE ProcessName = '{EXPLORER_PROCESS}.exe' OR ProcessName = '{LOCK_SCREEN_PROCESS}.exe'"));
            int stopped = 0;

            Action stop = () =>
            {
                if (Interlocked.Exchange(ref stopped, 1) != 0)
                    return;

                watcher.Stop();
                watcher.Dispose();
                Loggers.Debug($"{operatorId} - Stopped watching for Explorer or LogonUI process creation.");
            };

            watcher.EventArrived += (sender, eventArgs) =>
            {
                if (Volatile.Read(ref stopped) != 0)
                    return;

                string processId = eventArgs.NewEvent["ProcessID"].ToString();
                int sessionId = Convert.ToInt32(eventArgs.NewEvent["SessionID"]);
                Loggers.Info($"{operatorId} - Process '{eventArgs.NewEvent["ProcessName"]}' started. Process ID '{processId}', session ID '{sessionId}'.");

                ThreadPool.QueueUserWorkItem(_ => stop());
                onProcessCreated(processId, sessionId);
            };

            watcher.Start();
            Loggers.Debug($"{operatorId} - Watching for Explorer or LogonUI process creation.");
            return stop;
        }

        private static Process GetProcessInSession(string processName, int sessionId)
        {
            return Process.GetProcessesByName(processName).FirstOrDefault(p => p.SessionId == sessionId);
        }

        private static Process GetProcessOfUser(string processName, string userName, string domain)
        {
            return Process.GetProcessesByName(processName).FirstOrDefault(p => IsSessionOfUser(p.SessionId, userName, domain));
        }

        private static bool IsSessionOfUser(int sessionId, string userName, string domain)
        {
            string sessionUser = QuerySessionString(sessionId, InteropHelper.Wtsapi32.WTS_INFO_CLASS.WTSUserName);
            if (!string.Equals(sessionUser, userName, StringComparison.OrdinalIgnoreCase))
                return false;

            if (string.IsNullOrEmpty(domain) || domain == LOCAL_DOMAIN)
                domain = Environment.MachineName;

            string sessionDomain = QuerySessionString(sessionId, InteropHelper.Wtsapi32.WTS_INFO_CLASS.WTSDomainName);
            return string.Equals(sessionDomain, domain, StringComparison.OrdinalIgnoreCase);
        }

        private static string QuerySessionString(int sessionId, InteropHelper.Wtsapi32.WTS_INFO_CLASS infoClass)
        {
            if (!InteropHelper.Wtsapi32.WTSQuerySessionInformation(InteropHelper.Wtsapi32.WTS_CURRENT_SERVER_HANDLE, sessionId, infoClass, out IntPtr buffer, out int _))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                return Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                InteropHelper.Wtsapi32.WTSFreeMemory(buffer);
            }
        }
    }
}
