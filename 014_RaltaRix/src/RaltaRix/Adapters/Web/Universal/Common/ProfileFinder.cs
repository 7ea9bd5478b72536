using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    /// <summary>
    /// Finds the browser profile a messaging host serves: the browser process that started the
    /// messaging host, its user data directory, and the profile holding the extension's settings
    /// </summary>
    public static class ProfileFinder
    {
        private const string CLASS_NAME = "ProfileFinder";

        /// <summary>
        /// Gets the connection data of the profile whose extension started this messaging host
        /// </summary>
        /// <param name="extensionId">The id of the extension that sent the profile notification</param>
        /// <returns>The connection data; its Hwnd is left for the caller to set</returns>
        public static ProfileConnectionData GetProfileConnectionData(string extensionId)
        {
            const string methodName = CLASS_NAME + ".GetProfileConnectionData";

            int browserProcessId = GetBrowserProcess(out BrowserType browserType, out string commandLine);
            string userDataPath = MultiProfileHelper.GetArgument(commandLine, MultiProfileHelper.USER_DATA_DIR_ARGUMENT).Trim('"');
            string commandLineProfile = MultiProfileHelper.GetArgument(commandLine, MultiProfileHelper.PROFILE_DIRECTORY_ARGUMENT).Trim('"');

            List<DirectoryInfo> extensionSettings = BrowserHelper.GetProfileLocations(browserType, ref userDataPath,
                out UserDataLocationInfo userDataLocationInfo);

            // Profiles holding settings of this extension, the most recently written first
            List<string> profiles = extensionSettings
                .Select(settings => new DirectoryInfo(Path.Combine(settings.FullName, extensionId)))
                .Where(settings => settings.Exists)
                .OrderByDescending(settings => settings.LastWriteTimeUtc)
                .Select(settings => settings.Parent.Parent.Name)
                .ToList();

            string profileName = profiles.Contains(commandLineProfile) ? commandLineProfile : profiles.FirstOrDefault() ?? string.Empty;

            Diagnostic.TraceInfo(TraceCategory.WEB, $"{methodName}: {browserType} Pid={browserProcessId}, extension {extensionId} " +
                $"found in profiles [{string.Join(", ", profiles)}], using \"{profileName}\" of \"{userDataPath}\" ({userDataLocationInfo})");

            return new ProfileConnectionData(IntPtr.Zero, browserProcessId, profileName, userDataLocationInfo, userDataPath)
            {
                BrowserType = browserType
            };
        }

        /// <summary>
        /// Walks up the parents of this process to the Chrome or Edge process that started it
        /// </summary>
        private static int GetBrowserProcess(out BrowserType browserType, out string commandLine)
        {
            browserType = BrowserType.Chrome;
            commandLine = string.Empty;

            QueryProcess(Process.GetCurrentProcess().Id, out _, out int processId, out _);
            while (processId != 0 && QueryProcess(processId, out string processName, out int parentProcessId, out commandLine))
            {
                if (string.Compare(processName, "chrome", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return processId;
                }

                if (string.Compare(processName, "msedge", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    browserType = BrowserType.Edge;
                    return processId;
                }

                processId = parentProcessId;
            }

            commandLine = string.Empty;
            return 0;
        }

        private static bool QueryProcess(int processId, out string processName, out int parentProcessId, out string commandLine)
        {
            const string methodName = CLASS_NAME + ".QueryProcess";
            processName = string.Empty;
            parentProcessId = 0;
            commandLine = string.Empty;

            try
            {
                string query = $"SELECT Name, ParentProcessId, CommandLine FROM Win32_Process WHERE ProcessId = {processId}";
                using (var searcher = new ManagementObjectSearcher(@"root\CIMV2", query))
                {
                    foreach (ManagementBaseObject process in searcher.Get())
                    {
                        processName = Path.GetFileNameWithoutExtension(process["Name"] as string ?? string.Empty);
                        parentProcessId = Convert.ToInt32((uint)process["ParentProcessId"]);
                        commandLine = process["CommandLine"] as string ?? string.Empty;
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Diagnostic.TraceError(TraceCategory.WEB, $"{methodName}: unable to query process {processId}: {e.Message}");
            }

            return false;
        }
    }
}
