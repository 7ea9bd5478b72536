/*
 * Locates an installed Edge browser and its user data directory for the web adapter, and reports
 * whether Edge is currently running. The executable lookup reads the App Paths registry key under
 * HKLM and then under HKCU; a 64-bit process also tries the Wow6432Node view. The user data lookup
 * tries an environment variable first, then group-policy registry values, then a default path. In
 * a policy value, ${name} tokens are expanded through a fixed table of machine and folder values.
 * Directories for other accounts are derived by swapping the current user name in the current
 * user's path.
 */
#region Namespaces

using Microsoft.Win32;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

#endregion Namespaces

namespace RaltaRix.Adapters.Web.Universal.Edge
{
    /// <summary>
    /// Every member is static, and no mutable state is shared between them; only the constants
    /// below are common to them.
    /// </summary>
    public static class EdgeHelper
    {
        #region Fields

        private const string EDGE_REGISTRY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\msedge.exe";
        private const string EDGE_REGISTRY_PATH_WOW = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\App Paths\msedge.exe";
        /// <summary>
        /// Composite-format template whose {0} is never filled here; GetEdgePathArgs hands the
        /// template out as is.
        /// </summary>
        private const string EDGE_ARGS = @"--new-window {0}";
        private const string EDGE_USER_DATA_DIR_ENV_VAR = "EDGE_USER_DATA_DIR";
        /// <summary>
        /// Window class prefix passed to BrowserHelper when checking whether an Edge window exists.
        /// </summary>
        public const string BASE_EDGE_BROWSER_WINDOW_CLASS = "Chrome_WidgetWin_";
        public const string EDGE_BASE_PROCESS_NAME = "msedge";
        public const string EDGE_PROCESS_NAME = "msedge.exe";
        public const string EDGE_GROUP_POLICY_REGISTRY_PATH = @"SOFTWARE\Policies\Microsoft\Edge";
        public const string EDGE_GROUP_POLICY_REGISTRY_PATH_WOW = @"SOFTWARE\WOW6432Node\Policies\Microsoft\Edge";
        public const string DEFAULT_RELATIVE_EDGE_USER_DATA_DIR_PATH = @"Microsoft\Edge\User Data";
        #endregion

        #region Properties

        /// <summary>
        /// Delegates to BrowserHelper with Edge's window class prefix, its browser type and its
        /// process name without ".exe".
        /// </summary>
        public static bool IsEdgeRunning
        {
            get => BrowserHelper.IsBrowserRunning(BASE_EDGE_BROWSER_WINDOW_CLASS, BrowserType.Edge, EDGE_BASE_PROCESS_NAME);
        }

        #endregion

        #region Methods

        /// <summary>
        /// True exactly when GetEdgePath yields a non-empty path from either registry hive.
        /// </summary>
        public static bool IsEdgeInstalled()
        {
            return !String.IsNullOrEmpty(GetEdgePath());
        }

        /// <summary>
        /// arguments always receives the unformatted template, even on failure. The return value is
        /// true only when a non-empty executable path was found; a failure is traced as an error.
        /// </summary>
        public static bool GetEdgePathArgs(out string path, out string arguments)
        {
            bool result = false;
            arguments = EDGE_ARGS;

            path = GetEdgePath();
            if (String.IsNullOrEmpty(path))
            {
                Diagnostic.TraceError(TraceCategory.WEB, string.Format("{0}: Could not obtain path to start Edge", "EdgeHelper.GetEdgePathArgs"));
            }
            else
            {
                result = true;
            }

            return result;
        }
        /// <summary>
        /// A machine-wide registration wins, and the current-user hive is read only when HKLM gives
        /// an empty result. Never returns null, because GetEdgePathFromRegistry maps null to empty.
        /// </summary>
        public static string GetEdgePath()
        {
            string result = GetEdgePathFromRegistry(Registry.LocalMachine);
            if (string.IsNullOrEmpty(result))
            {
                result = GetEdgePathFromRegistry(Registry.CurrentUser);
            }

            return result;
        }

        /// <summary>
        /// Resolves in a fixed order. The EDGE_USER_DATA_DIR environment variable comes first and
        /// is returned without expansion. Next come the policy value from HKLM, then the one from
        /// HKCU, and finally BrowserHelper's default path. Only a registry policy value goes
        /// through ${...} expansion.
        /// </summary>
        public static string GetCurrentUserEdgeUserDataDir()
        {
            string methodName = "EdgeHelper.GetCurrentUserEdgeUserDataDir";

            string userDataDir = Environment.GetEnvironmentVariable(EDGE_USER_DATA_DIR_ENV_VAR);

            if (!String.IsNullOrEmpty(userDataDir))
            {
                return userDataDir;
            }

            userDataDir = BrowserHelper.GetRegistryUserDataPath(BrowserType.Edge, Registry.LocalMachine);
            if (String.IsNullOrEmpty(userDataDir))
            {
                userDataDir = BrowserHelper.GetRegistryUserDataPath(BrowserType.Edge, Registry.CurrentUser);
            }

            if (String.IsNullOrEmpty(userDataDir))
            {
                return BrowserHelper.GetDefaultUserDataPath(BrowserType.Edge);
            }

            // Reaching this point means a policy registry value was found, so it is expanded
            // before being returned.
            Diagnostic.TraceVerbose(TraceCategory.WEB, $"{methodName}: Edge is using group policy for user data directory");

            string expandedPath = ExpandEdgeUserDataRegistryPath(userDataDir);
            Diagnostic.TraceVerbose(TraceCategory.WEB, $"{methodName}: Expanded edge user data directory value {expandedPath}");
            return expandedPath;
        }

        /// <summary>
        /// Builds one candidate user data path for each folder under the users directory, by
        /// putting that folder's name in place of the current user name in the current user's path.
        /// Example: current path C:\Users\UserA\AppData\Local\Microsoft\Edge\User Data and folder
        /// UserB give C:\Users\UserB\AppData\Local\Microsoft\Edge\User Data. Replace swaps every
        /// occurrence of the name, not only the folder segment.
        /// </summary>
        public static string[] GetAllUsersEdgeUserDataDir()
        {
            string usersDir = @"C:\Users\";

            string userDataDir = GetCurrentUserEdgeUserDataDir();

            List<string> result = new List<string>();
            // Listing the users folder sits outside the try, so an exception here reaches the
            // caller. An error for a single folder below is swallowed, and that folder is skipped.
            string[] dirPathArr = Directory.GetDirectories(usersDir);
            foreach (string dirPath in dirPathArr)
            {
                try
                {
                    string dirName = new DirectoryInfo(dirPath).Name;
                    if (string.IsNullOrEmpty(dirName))
                    {
                        continue;
                    }

                    // The current user's own folder gets the path unchanged; the comparison is
                    // ordinal and case-sensitive.
                    if (dirName.Equals(Environment.UserName))
                    {
                        result.Add(userDataDir);
                    }
                    else
                    {
                        result.Add(userDataDir.Replace(Environment.UserName, dirName));
                    }
                }
                catch (Exception) { }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Turns doubled backslashes into single separators, then replaces each ${name} token with
        /// its value from ExpandEdgePolicyPathVariable. Token positions are found in the original
        /// string while replacements go into the copy, so an earlier substitution never shifts the
        /// scan. Example: ${local_app_data}\\Edge becomes the local application data folder
        /// followed by \Edge. A token whose value is unknown or empty stays in the result
        /// literally.
        /// </summary>
        private static string ExpandEdgeUserDataRegistryPath(string unexpandedPath)
        {
            string expandedPath = unexpandedPath.Replace("\\\\", Path.DirectorySeparatorChar.ToString());

            int variableStart = unexpandedPath.IndexOf("${", StringComparison.CurrentCulture);
            while (variableStart > -1)
            {
                int variableEnd = unexpandedPath.IndexOf("}", variableStart, StringComparison.CurrentCulture);
                // An opening ${ with no later } ends the scan, so that token and anything after it
                // stay unexpanded.
                if (variableEnd > -1)
                {
                    int variableNameLength = variableEnd - (variableStart + "${".Length);
                    string variableName = unexpandedPath.Substring(variableStart + "${".Length, variableNameLength);
                    string variableValue = ExpandEdgePolicyPathVariable(variableName);
                    if (!string.IsNullOrEmpty(variableValue))
                    {
                        // Replace covers every occurrence of the same token at once, so a repeated
                        // token is fully expanded on its first match.
                        expandedPath = expandedPath.Replace("${" + variableName + "}", variableValue);
                    }

                    // The next search starts at the closing brace of the token just handled.
                    variableStart = unexpandedPath.IndexOf("${", variableEnd, StringComparison.CurrentCulture);
                }
                else
                {
                    variableStart = -1;
                }
            }

            return expandedPath;
        }

        // https://docs.microsoft.com/en-us/deployedge/microsoft-edge-security-guidance-userdirdatapath#expandsz-userdirdatapath
        private static string ExpandEdgePolicyPathVariable(string pathVariable)
        {
            string methodName = "EdgeHelper.ExpandEdgePolicyPathVariable";
            string returnVal;
            // Lowercasing makes token names case-insensitive. An unknown name traces a warning and
            // returns empty. CLIENTNAME or SESSIONNAME may be unset and give null, which the
            // caller treats like empty, leaving the token untouched.
            switch (pathVariable.ToLower())
            {
                case "machine_name":
                    returnVal = Environment.MachineName;
                    break;
                case "user_name":
                    returnVal = Environment.UserName;
                    break;
                case "client_name":
                    returnVal = Environment.GetEnvironmentVariable("CLIENTNAME");
                    break;
                case "documents":
                    returnVal = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    break;
                case "global_app_data":
                    returnVal = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    break;
                case "local_app_data":
                    returnVal = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    break;
                case "profile":
                    returnVal = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    break;
                case "program_files":
                    returnVal = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    break;
                case "roaming_app_data":
                    returnVal = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    break;
                case "session_name":
                    returnVal = Environment.GetEnvironmentVariable("SESSIONNAME");
                    break;
                case "windows":
                    returnVal = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                    break;
                default:
                    Diagnostic.TraceWarning(TraceCategory.WEB, methodName + ": " + pathVariable + " is not a supported path variable.");
                    returnVal = string.Empty;
                    break;
            }

            return returnVal;
        }

        /// <summary>
        /// Opens the App Paths entry under the given hive. When the entry is absent and the process
        /// is 64-bit (8-byte pointers), it retries the Wow6432Node view. Whichever key was opened
        /// is closed in the finally block. Returns the key's default value, or an empty string when
        /// the key is missing, the value is absent or the value is not a string.
        /// </summary>
        private static string GetEdgePathFromRegistry(RegistryKey key)
        {
            const string methodName = "EdgeHelper.GetEdgePathFromRegistry";
            string path = string.Empty;

            RegistryKey ieKey = key.OpenSubKey(EDGE_REGISTRY_PATH);
            try
            {
                if (ieKey == null && IntPtr.Size == 8)
                {
                    Diagnostic.TraceVerbose(TraceCategory.WEB, string.Format(
                        "{0}: Edge product location not found at {1} for 64 bit runtime host.  Trying Wow6432Node",
                        methodName,
                        Path.Combine(key.Name, EDGE_REGISTRY_PATH)));

                    ieKey = key.OpenSubKey(EDGE_REGISTRY_PATH_WOW);

                    if (ieKey == null)
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, string.Format("{0}: Edge product location not found at {1}",
                            methodName, Path.Combine(key.Name, EDGE_REGISTRY_PATH_WOW)));
                    }
                }

                if (ieKey != null)
                {
                    // A null name reads the key's unnamed (Default) value; the as cast yields null
                    // for a non-string value.
                    path = ieKey.GetValue(null) as string;

                    if (!string.IsNullOrEmpty(path))
                    {
                        Diagnostic.TraceInfo(TraceCategory.WEB, string.Format("{0}: Edge product location is '{1}'", methodName, path));
                    }
                    else
                    {
                        Diagnostic.TraceError(TraceCategory.WEB, string.Format(
                            "{0}: Edge product location was found at {1}, but '(Default)' did not exist or did not contain a value",
                            methodName, ieKey.Name));
                    }
                }
            }
            finally
            {
                ieKey?.Close();
            }

            return path ?? string.Empty;
        }

        /// <summary>
        /// Runs only while Edge is running. Walks the top-level windows looking for a hidden window
        /// of class IEFrame. For the first one found, it traces a warning naming that window's
        /// process and stops the walk. Visible IEFrame windows and windows of any other class are
        /// passed over.
        /// </summary>
        internal static void LogRunningIEProcess()
        {
            string methodName = "EdgeHelper.LogRunningIEProcess";
            if (!EdgeHelper.IsEdgeRunning)
            {
                return;
            }

            User.EnumWindowsProc enumWindowsCallback = (hwnd, lParam) =>
            {
                StringBuilder className = new StringBuilder(256);

                // A zero return means the class name could not be read; the window's handle and
                // the last error are traced, and enumeration continues.
                int result = User.GetClassName(hwnd, className, className.Capacity);
                if (result == 0)
                {
                    Diagnostic.TraceVerbose($"{methodName}: {nameof(User.GetClassName)} for Hwnd {hwnd.ToInt32():X8} " +
                                            $"returned 0. LastError=0x{Kernel.GetLastError():X}");
                    return true; // continue enumerating windows.
                }

                // Skips windows that are not IEFrame (compared case-insensitively) or that are
                // visible, so only a hidden IEFrame window reaches the process lookup.
                if (!className.ToString().EqualsIgnoreCase("IEFrame") || User.IsWindowVisible(hwnd))
                {
                    return true;
                }

                int threadProcessId = 0;
                User.GetWindowThreadProcessId(hwnd, ref threadProcessId);
                Process iEProcess = Process.GetProcessById(threadProcessId);

                Diagnostic.TraceWarning(TraceCategory.WEB,
                    $"{methodName}: {iEProcess.ProcessName} handle {iEProcess.Id} and its child processes will not be injected." +
                    $" This process was running before start up.");
                return false; // no need to continue enumerating windows.
            };

            // The lambda decides whether enumeration continues: true moves to the next window,
            // false ends EnumWindows early. lParam is not used.
            User.EnumWindows(enumWindowsCallback, 0);
        }
        #endregion
    }
}
