/*
 * Detects, launches and locates Chromium-style browsers and Electron apps on Windows.
 * IsBrowserRunning first checks for a named global mutex through IsMessagingHostRunning, and only
 * then scans top-level windows by class name and owning process name. StartBrowser builds a
 * command line from the adapter's settings, adding profile and user data directory when
 * multi-profile is enabled, then hands off to a Chrome/Edge launcher or the Electron launcher. The
 * profile-location methods pick the user data root in this order: machine group policy, user group
 * policy, caller path, default path. They then list the profile folders under that root that hold
 * an extension subfolder, for one user or for every user folder. Besides constants, the only
 * shared state is the escaped separator used to build regex patterns.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using Microsoft.Win32;
using System.Windows.Forms;
using RaltaRix.Adapters.Web.Universal.Chrome;
using RaltaRix.Adapters.Web.Universal.Edge;
using RaltaRix.Adapters.Web.Universal.Service;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    public static class BrowserHelper
    {
        /// <summary>
        /// The class name
        /// </summary>
        private const string CLASS_NAME = "BrowserHelper";

        /// <summary>
        /// Regex-escaped directory separator used to build patterns; on Windows the separator "\"
        /// becomes "\\" so it matches a literal backslash.
        /// </summary>
        private static string mDirectorySeparator = Regex.Escape($"{Path.DirectorySeparatorChar}");

        /// <summary>
        /// Name of the registry value read under the browser's policy key to find a policy-defined
        /// user data directory.
        /// </summary>
        private const string USER_DATA_DIR_GROUP_POLICY_NAME = "UserDataDir";

        /// <summary>
        /// Subfolder that marks a profile when ProfileSearchType.LocalExtensionSettings is set; the
        /// returned entry is then this subfolder itself rather than the profile folder.
        /// </summary>
        private const string LOCAL_EXT_SETTINGS = "Local Extension Settings";

        /// <summary>
        /// Subfolder that marks a profile for the other search types; the profile folder itself is
        /// returned.
        /// </summary>
        private const string EXTENSION_FOLDER = "Extensions";

        /// <summary>
        /// Gets a value indicating whether or not the browser is running
        /// </summary>
        /// <returns>Whether or not it is running</returns>
        public static bool IsBrowserRunning(string windowClassName, Service.BrowserType browserType, string browserProcessName)
        {
            string methodName = CLASS_NAME + ".IsBrowserRunning";
            // The mutex check comes first because it is cheap; the window scan only runs when no
            // messaging-host mutex was found or it could not be opened.
            bool isBrowserRunning = IsMessagingHostRunning(browserType);
            if (!isBrowserRunning)
            {
                ICollection<IntPtr> hwnds = Win32Helper.GetTopLevelWindows(true);
                foreach (var hwnd in hwnds)
                {
                    string wndClassName = WindowHelper.GetWindowClassName(hwnd);
                    // Prefix match, so a caller passing "X" also accepts windows whose class is
                    // "X_1" or similar; the process name must still match before the result is
                    // true.
                    if (wndClassName.StartsWith(windowClassName))
                    {
                        try
                        {
                            // The process can exit between window enumeration and this lookup, and
                            // GetProcessById then throws; the catch logs the window and moves on
                            // to the next one instead of failing the whole check.
                            var wndProcess = Process.GetProcessById(WindowHelper.GetProcessIdByHandle(hwnd));
                            var processName = wndProcess.ProcessName;
                            if (processName.Equals(browserProcessName, StringComparison.OrdinalIgnoreCase))
                            {
                                isBrowserRunning = true;
                                // Stops at the first window whose class and process both match;
                                // the remaining windows are not inspected.
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Diagnostic.TraceError(TraceCategory.WEB, "Exception Thrown. " + WindowHelper.HwndToString(hwnd));
                            Diagnostic.PublishException(TraceCategory.WEB, ex, (NameValueCollection)null);
                        }
                    }
                }
            }
            return isBrowserRunning;
        }

        /// <summary>
        /// The "Global\" prefix places the mutex in the machine-wide namespace so it is visible
        /// across sessions; IsMessagingHostRunning passes the browser type name, so Chrome gives
        /// "Global\Torrovio_2_.Chrome.MessagingHostRunning".
        /// </summary>
        public static string GetMutexName(string infixName) =>
            $"Global\\Torrovio_2_.{infixName}.MessagingHostRunning";

        public static bool StartBrowser(UniversalWebAdapter adapter, out Process browserProcess)
        {
            const string CLASS_NAME = "BrowserHelper.StartBrowser";
            BrowserType browser = adapter.BrowserType;

            browserProcess = null;
            try
            {
                // Null additional arguments become empty so the Contains checks below never see
                // null.
                String additionalArgs = adapter.AdditionalArguments ?? string.Empty;
                if(adapter.MultiProfileEnabled)
                {
                    // Arguments the caller already supplied win: the profile switch is only
                    // appended when none is present and the adapter has a non-empty profile.
                    if (!additionalArgs.Contains("--profile-directory=") && !string.IsNullOrEmpty(adapter.Profile))
                    {
                        additionalArgs += $" --profile-directory={adapter.Profile.AddQuotes()}";
                    }
                    if (!additionalArgs.Contains("--user-data-dir="))
                    {
                        // The user data directory from MultiProfileHelper is appended only when no
                        // explicit --user-data-dir exists and the helper returns a non-empty
                        // value.
                        string userDataDirectory = MultiProfileHelper.GetUserDataDirectory(adapter);
                        if (!string.IsNullOrEmpty(userDataDirectory))
                        {
                            additionalArgs += $" --user-data-dir={userDataDirectory.AddQuotes()}";
                        }
                    }
                }
                string startPage = adapter.StartPage;
                string browserExePath = "";
                string browserArgs = "";

                // For Chrome and Edge, a false result from the path helper leaves the switch
                // through break and falls to the failure trace below, returning false.
                switch (browser)
                {
                    case BrowserType.Chrome:
                        if (ChromeHelper.GetChromePathArgs(out browserExePath, out browserArgs))
                        {
                            return BrowserHelper.StartBrowserInternal(browser, browserExePath, browserArgs,
                                additionalArguments: additionalArgs, startPage: startPage, out browserProcess);
                        }
                        break;
                    case BrowserType.Electron:
                        // Electron takes its executable and working directory from the adapter's
                        // Electron configuration; the out process is not assigned on this branch
                        // and stays null.
                        browserExePath = (string)adapter.ElectronConfiguration.Path;
                        string workingDirectory = adapter.ElectronConfiguration.WorkingDirectory;
                        return BrowserHelper.StartElectron(browserExePath, additionalArgs, workingDirectory, adapter);
                    case BrowserType.Edge:
                        if (EdgeHelper.GetEdgePathArgs(out browserExePath, out browserArgs))
                        {
                            return BrowserHelper.StartBrowserInternal(browser, browserExePath, browserArgs,
                                additionalArguments: additionalArgs, startPage: startPage, out browserProcess);
                        }
                        break;
                    default:
                        Diagnostic.TraceError(TraceCategory.WEB, $"{CLASS_NAME}: Unsupported BrowserType {browser}");
                        break;
                }
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.WEB, $"{CLASS_NAME}: Exception while starting {browser}");
                Diagnostic.PublishException(ex);

                // Exceptions while starting Chrome or Edge are logged and turn into a false
                // result, but Electron failures are rethrown to the caller after logging.
                if (browser == BrowserType.Electron)
                {
                    throw;
                }
            }

            // Reached when the path lookup failed, the browser type is unsupported, or a
            // non-Electron exception was caught.
            Diagnostic.TraceError(TraceCategory.WEB, CLASS_NAME + ": Unable to start browser");
            return false;
        }

        public static List<DirectoryInfo> GetAllUserProfileLocations(BrowserType browserType)
        {
            // Starting from an empty path means the root comes from group policy or the default
            // location, and the resolved value is discarded.
            string userDataPath = "";
            return GetProfileLocationsInternal(browserType, profileSearch: ProfileSearchType.IncludeAllUsers,
                ref userDataPath, out var unused);
        }

        /// <summary>
        /// Default search returns profile folders that contain an "Extensions" subfolder, from one
        /// user data root only.
        /// </summary>
        public static List<DirectoryInfo> GetProfileLocations(BrowserType browserType, string userDataPath = "") =>
            GetProfileLocationsInternal(browserType, profileSearch: ProfileSearchType.Default,
                ref userDataPath, out var unused);


        /// <summary>
        /// The ref path returns the resolved root (policy, caller or default) to the caller, and
        /// the entries returned are the "Local Extension Settings" folders, not the profile
        /// folders.
        /// </summary>
        public static List<DirectoryInfo> GetProfileLocations(BrowserType browserType, ref string userDataPath, out UserDataLocationInfo userDataLocationInfo) =>
            GetProfileLocationsInternal(browserType, profileSearch: ProfileSearchType.LocalExtensionSettings, ref userDataPath, out userDataLocationInfo);

        public static string GetLocalOrPublicPath(Environment.SpecialFolder specialFolder)
        {
            string folderPath = Environment.GetFolderPath(specialFolder);
            if (!IsLocalUser())
            {
                string userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                // The profile path is escaped because its backslashes would otherwise be read as
                // regex syntax; matching ignores case, as Windows paths do.
                folderPath = Regex.Replace(folderPath, Regex.Escape(userProfilePath), GetPublicUserPath(), RegexOptions.IgnoreCase);
            }
            return folderPath;
        }

        /// <summary>
        /// Only Chrome and Edge have a default root; any other type throws ArgumentException, so
        /// callers must filter by type first.
        /// </summary>
        public static string GetDefaultUserDataPath(BrowserType browserType)
        {
            string localApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (!IsLocalUser())
            {
                localApplicationDataPath = GetLocalOrPublicAppData();
            }
            if (browserType == BrowserType.Chrome)
            {
                return Path.Combine(localApplicationDataPath, @"Google\Chrome\User Data");
            }
            if (browserType == BrowserType.Edge)
            {
                return Path.Combine(localApplicationDataPath, @"Microsoft\Edge\User Data");
            }
            else
            {
                throw new ArgumentException($"Browser type: {browserType} must be Chrome or Edge");
            }
        }

        /// <summary>
        /// Returns the policy user data directory from the given hive, or an empty string when the
        /// key or value is missing; unsupported browser types throw before the registry is touched.
        /// </summary>
        public static string GetRegistryUserDataPath(BrowserType browserType, RegistryKey key)
        {
            string methodName = CLASS_NAME + ".GetRegistryUserDataPath";
            string path = string.Empty;
            RegistryKey subKeys = null;
            string registryPolicyPath = string.Empty;
            string registryWOWPath = string.Empty;
            if(browserType == BrowserType.Chrome)
            {
                registryPolicyPath = @"SOFTWARE\Policies\Google\Chrome";
                registryWOWPath = @"SOFTWARE\WOW6432Node\Policies\Google\Chrome"; // SOFTWARE/Policies does not always work even when process is 32-bit, so WOW6432Node is stated explicitly
            }
            else if (browserType == BrowserType.Edge)
            {
                registryPolicyPath = @"SOFTWARE\Policies\Microsoft\Edge";
                registryWOWPath = @"SOFTWARE\WOW6432Node\Policies\Microsoft\Edge"; // SOFTWARE/Policies does not always work even when process is 32-bit, so WOW6432Node is stated explicitly
            }
            else
            {
                throw new ArgumentException($"Browser type: {browserType} must be Chrome or Edge");
            }
            try
            {
                // The native policy path is tried first; the fallback below applies only when it
                // is missing.
                subKeys = key.OpenSubKey(registryPolicyPath);

                // If 64-bit system and 64-bit runtime host, use the 64-bit hive (32-bit otherwise).
                // If 64-bit system and 32-bit runtime host, the hive is redirected to Wow6432Node.  Start using it to find the key if it was not found originally
                if (subKeys == null && IntPtr.Size == 8)
                {
                    Diagnostic.TraceVerbose(TraceCategory.WEB, $"{methodName}: {browserType} group policy registry not found at {Path.Combine(key.Name, registryPolicyPath)} for 64 bit runtime host.  Trying Wow6432Node");
                    subKeys = key.OpenSubKey(registryWOWPath);
                    if (subKeys == null)
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, $"{methodName}: {browserType} group policy registry not found at {Path.Combine(key.Name, registryWOWPath)}");
                    }
                }
                else if (subKeys == null && IntPtr.Size == 4)
                {
                    Diagnostic.TraceVerbose(TraceCategory.WEB, $"{methodName}: {browserType} group policy registry not found at {Path.Combine(key.Name, registryPolicyPath)} for 32 bit runtime host.");
                }
                if (subKeys != null)
                {
                    // The "as string" cast yields null when the value is absent or is not a
                    // string, which ends up as the empty result below.
                    path = subKeys.GetValue(USER_DATA_DIR_GROUP_POLICY_NAME) as string;
                    if (!string.IsNullOrEmpty(path))
                    {
                        Diagnostic.TraceInfo(TraceCategory.WEB, $"{methodName}: {browserType} user data directory group policy is '{path}'");
                    }
                    else
                    {
                        Diagnostic.TraceInfo(TraceCategory.WEB, $"{methodName}: {browserType} group policy location existed at {subKeys.Name}, but " +
                                                          $"'{USER_DATA_DIR_GROUP_POLICY_NAME}' did not exist or did not contain a value");
                    }
                }
            }
            finally
            {
                // The opened key is closed even when reading throws, so no registry handle is left
                // open.
                subKeys?.Close();
            }
            // Callers can test the result with IsNullOrEmpty without a null check.
            return path ?? string.Empty;
        }

        /// <summary>
        /// Appending a separator and taking the directory name removes one trailing separator if
        /// present: "C:\a\b" becomes "C:\a\b\" and GetDirectoryName returns "C:\a\b".
        /// </summary>
        public static string RemoveTrailingSlash(string path) =>
            Path.GetDirectoryName($"{path}{Path.DirectorySeparatorChar}");

        /// <summary>
        /// Starts the browser
        /// </summary>
        private static bool StartBrowserInternal(BrowserType browserType, string path, string requiredArguments,
            string additionalArguments, string startPage, out Process browserProcess)
        {
            const string CLASS_NAME = "BrowserHelper.StartBrowserInternal";
            bool started = false;
            browserProcess = null;

            try
            {
                // requiredArguments is a format string whose {0} receives the start page, so any
                // literal braces in it must be doubled; a FormatException here is caught below and
                // reported as a failed start.
                string startArgs = string.Format(requiredArguments, startPage);
                if (!string.IsNullOrEmpty(additionalArguments))
                {
                    // Additional arguments are placed before the required ones. Example:
                    // additional "--incognito" and required "{0}" with start page P give
                    // "--incognito P".
                    startArgs = additionalArguments + " " + startArgs;
                }
                Diagnostic.TraceInfo(TraceCategory.WEB, $"{CLASS_NAME}: Starting {browserType} with arguments {startArgs}");
                ProcessStartInfo startInfo = new ProcessStartInfo(path, startArgs);
                browserProcess = Process.Start(startInfo);
                Diagnostic.TraceInfo(TraceCategory.WEB, $"{CLASS_NAME}: {browserType} started.  StartPage={startPage ?? "(null)"}");

                started = true;
            }
            catch (Exception ex)
            {
                // Launch failures are reported and the method returns false with browserProcess
                // still null.
                Diagnostic.TraceVerbose(TraceCategory.WEB, $"Encountered exception while starting {browserType} browser.");
                Diagnostic.ExceptionReport(ex);
            }

            return started;
        }

        /// <summary>
        /// Starts electron
        /// </summary>
        private static bool StartElectron(string path, string arguments, string workingDirectory, UniversalWebAdapter adapter)
        {
            const string CLASS_NAME = "BrowserHelper.StartElectron";
            bool started = true;
            // An empty result from GetSecureFileName means no usable path, so the user is told
            // through the service dialog and no process is started.
            string secureFilePath = SecurityUtils.GetSecureFileName(path, true);

            if (string.IsNullOrEmpty(secureFilePath))
            {
                adapter.ShowServiceDialog("The path property must be set in order to start interrogation of electron.", "Interrogation Error", MessageBoxButtons.OK);
                started = false;
            }
            else
            {
                Diagnostic.TraceInfo(TraceCategory.WEB, $"{CLASS_NAME}: Electron starting. Starting {secureFilePath} {arguments} from {workingDirectory}");
                ProcessStartInfo startInfo = new ProcessStartInfo(secureFilePath, arguments);
                // Shell execution is turned off so the configured working directory is used
                // directly for the new process; an exception from Process.Start is not caught here
                // and reaches StartBrowser, which rethrows it for Electron.
                startInfo.UseShellExecute = false;
                startInfo.WorkingDirectory = workingDirectory;
                Process.Start(startInfo);
            }

            return started;
        }

        /// <summary>
        /// Lists the direct subfolders of one user data root and keeps those that contain the
        /// marker subfolder chosen by the search flags.
        /// </summary>
        private static List<DirectoryInfo> GetProfileFromFolderIdentifier(DirectoryInfo userDataDirectory, ProfileSearchType profileSearch)
        {
            List<DirectoryInfo> profiles = new List<DirectoryInfo>();

            // If the root cannot be listed, the empty array is kept and the method returns an
            // empty list instead of throwing.
            DirectoryInfo[] directories = Array.Empty<DirectoryInfo>();
            try
            {
                directories = userDataDirectory.GetDirectories();
            }
            catch (Exception ex)
            {
                Diagnostic.TraceInfo(TraceCategory.WEB,$"Skipping \"{userDataDirectory}\": {ex.Message}");
            }

            foreach (DirectoryInfo directory in directories)
            {
                try
                {
                    bool fromLocalExtSettings = profileSearch.HasFlag(ProfileSearchType.LocalExtensionSettings);
                    string extensionFolder = fromLocalExtSettings ? LOCAL_EXT_SETTINGS : EXTENSION_FOLDER;
                    // The search pattern is a plain folder name with no wildcards, so the count is
                    // 0 or 1 depending on whether that exact subfolder exists.
                    int extensionDirCount = directory.GetDirectories(extensionFolder).Count();

                    if (extensionDirCount > 0)
                    {
                        // Example: for "User Data\Default" holding "Local Extension Settings", the
                        // LocalExtensionSettings search adds "User Data\Default\Local Extension
                        // Settings"; the other searches add "User Data\Default" when it has
                        // "Extensions".
                        profiles.Add(fromLocalExtSettings ?
                            new DirectoryInfo(Path.Combine(directory.FullName, LOCAL_EXT_SETTINGS))
                            : directory);
                    }
                }
                catch (UnauthorizedAccessException ex)
                {

                    // Only access-denied folders are skipped here; other I/O exceptions from a
                    // single folder propagate to the caller.
                    Diagnostic.TraceInfo(TraceCategory.WEB, $"Skipping {directory}: {ex.Message}");
                }
            }

            return profiles;
        }

        /// <summary>
        /// Resolves the user data root, chooses one root or one per user, then gathers the profile
        /// entries from each root in order.
        /// </summary>
        private static List<DirectoryInfo> GetProfileLocationsInternal(BrowserType browserType, ProfileSearchType profileSearch, ref string userDataPath, out UserDataLocationInfo userDataLocationInfo)
        {
            List<DirectoryInfo> profilesLocations = new List<DirectoryInfo>();

            // This call may replace the caller's path with a policy value or the default, and
            // records which source was used.
            GetUserDataPathInfo(browserType, ref userDataPath, out userDataLocationInfo);

            if (string.IsNullOrEmpty(userDataPath))
            {
                // Guard so the directory scans below never start from an empty path.
                throw new ArgumentNullException(nameof(userDataPath), "User data directory does not exist");
            }

            List<DirectoryInfo> userDataPaths;
            if (profileSearch.HasFlag(ProfileSearchType.IncludeAllUsers))
            {
               // The all-users search replaces the single root with one root per user folder that
               // contains the same relative layout.
               userDataPaths = GetAllUserRootProfilePaths(userDataPath, userDataLocationInfo);
            }
            else
            {
                if(userDataLocationInfo == UserDataLocationInfo.Registry)
                {
                    // Policy values can contain variables, so they are expanded through
                    // ChromiumPolicyPathParser before the path is used as a directory.
                    userDataPath = ChromiumPolicyPathParser.ExpandVariables(userDataPath, true);
                }
                userDataPaths = new List<DirectoryInfo>() { new DirectoryInfo(userDataPath) };
            }

            foreach (DirectoryInfo currentUserDataPath in userDataPaths)
            {
                profilesLocations.AddRange(GetProfileFromFolderIdentifier(currentUserDataPath, profileSearch));
            }
            return profilesLocations;
        }

        private static List<DirectoryInfo> GetAllUserRootProfilePaths(string currentUserDataPath, UserDataLocationInfo userDataLocationInfo)
        {
            List<DirectoryInfo> userProfileRoots = new List<DirectoryInfo>();

            // The fallback root is the parent of the public user folder, such as "C:\Users".
            DirectoryInfo currentUserRoot = new DirectoryInfo(GetPublicUserPath());
            DirectoryInfo rootPath = currentUserRoot.Parent;

            string relativePath = null; // not supported by registry path
            string realUserDataPath = currentUserDataPath; // expanded name if path was from policy, default

            // Non-policy paths are made relative to the current or public profile; policy paths
            // are split below using the user-name variable or the users root.
            if(userDataLocationInfo != UserDataLocationInfo.Registry)
            {
                relativePath = GetRelativeUserDataPath(currentUserDataPath, out rootPath);
            }
            else
            {
                realUserDataPath = ChromiumPolicyPathParser.ExpandVariables(currentUserDataPath, false);

                // When the expanded policy path still holds the user-name variable as a folder,
                // the part before it becomes the root and the part after it the relative path, so
                // each user folder takes the variable's place.
                if (GetSurroundingPath(realUserDataPath, ChromiumPolicyPathParser.UserNameVar, out var newRootPath, out var newRelativePath))
                {
                    rootPath = newRootPath;
                    relativePath = newRelativePath;
                }
                else
                {
                    // Without that variable, the users root plus one folder name is stripped; null
                    // means the path does not lie below the root.
                    relativePath = GetRemainingPath(realUserDataPath, rootPath.FullName);
                }
            }

            // With no relative path, the single expanded or given path is the only root.
            if (relativePath == null)
            {
                userProfileRoots.Add(new DirectoryInfo(realUserDataPath));
            }
            else
            {
                foreach (DirectoryInfo directory in rootPath.GetDirectories())
                {
                    string userProfilePath = Path.Combine(directory.FullName, relativePath);
                    try
                    {
                        // Folders that cannot be checked are ignored by the empty catch so one
                        // unreadable user folder does not stop the scan.
                        if (Directory.Exists(userProfilePath))
                        {
                            userProfileRoots.Add(new DirectoryInfo(userProfilePath));
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return userProfileRoots;
        }


        /// <summary>
        /// user data path priority:  considers group policy at both host machine and current user
        /// </summary>
        /// <param name="userDataPath">Command line path</param>
        private static void GetUserDataPathInfo(BrowserType browserType, ref string userDataPath, out UserDataLocationInfo userDataLocationInfo)
        {
            // Stays Default when neither policy nor caller supplies a path, even though the
            // default path is filled in below.
            userDataLocationInfo = UserDataLocationInfo.Default;

            // Machine policy is checked before user policy, so a machine value always wins.
            string policyDataPath = GetRegistryUserDataPath(browserType, Registry.LocalMachine);
            if (string.IsNullOrEmpty(policyDataPath))
            {
                policyDataPath = GetRegistryUserDataPath(browserType, Registry.CurrentUser);
            }
            // A policy value overrides whatever path the caller passed; without one, a non-empty
            // caller path is tagged as CommandLine.
            if (!string.IsNullOrEmpty(policyDataPath))
            {
                userDataLocationInfo = UserDataLocationInfo.Registry;
                userDataPath = policyDataPath;
            }
            else if (!string.IsNullOrEmpty(userDataPath))
            {
                userDataLocationInfo = UserDataLocationInfo.CommandLine;
            }
            // Example: no policy and an empty caller path give the per-browser default under local
            // app data, with the source left as Default.
            if (string.IsNullOrEmpty(userDataPath))
            {
                userDataPath = GetDefaultUserDataPath(browserType);
            }
        }

        /// <summary>
        /// The public user folder is the parent of the common documents folder, e.g.
        /// "C:\Users\Public\Documents" gives "C:\Users\Public".
        /// </summary>
        private static string GetPublicUserPath()
        {
            string commonDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            return Directory.GetParent(commonDocumentsPath).FullName;
        }

        private static string GetLocalOrPublicAppData()
        {
            return GetLocalOrPublicPath(Environment.SpecialFolder.LocalApplicationData);
        }

        private static bool IsLocalUser()
        {
            string commonDocumentsPath = GetPublicUserPath();
            string userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return Directory.GetParent(commonDocumentsPath)?.FullName == Directory.GetParent(userProfilePath)?.FullName;
        }

        /// <summary>
        /// Get relative user data path
        /// </summary>
        private static string GetRelativeUserDataPath(string currentUserDataPath, out DirectoryInfo rootUserFolder)
        {
            // Non-local users are measured against the public folder instead, matching the public
            // substitution in GetLocalOrPublicPath.
            string userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (!IsLocalUser())
            {
                userProfilePath = GetPublicUserPath();
            }
            DirectoryInfo currentUserRoot = new DirectoryInfo(userProfilePath);
            rootUserFolder = currentUserRoot.Parent;

            // The out root is the parent of the reference profile folder; the relative part comes
            // from PathEx.MakeRelativePath.
            return PathEx.MakeRelativePath(currentUserDataPath, userProfilePath);
        }

        private static string GetRemainingPath(string fullPath, string basePath)
        {
            var pattern = Regex.Escape(basePath) + mDirectorySeparator;
            var folderPattern = @"[^\\]+" + mDirectorySeparator;

            string unmatchedPath = Regex.Replace(fullPath, pattern + folderPattern, string.Empty, RegexOptions.IgnoreCase);
            // If nothing was removed, the path is not under basePath and null is returned, which
            // the caller treats as "no per-user layout".
            if (unmatchedPath == fullPath)
            {
                return null;
            }
            return unmatchedPath;
        }

        /// <summary>
        /// Splits fullPath around the first folder named directoryToSearch, matched without regard
        /// to case. Example: "C:\Users\V\AppData\X" with V gives root "C:\Users\" and remaining
        /// "AppData\X"; when V is the last folder, the remaining part is empty.
        /// </summary>
        private static bool GetSurroundingPath(string fullPath, string directoryToSearch, out DirectoryInfo rootPath, out string remainingPath)
        {
            bool success = false;
            rootPath = null;
            remainingPath = null;

            // The lazy group takes the shortest prefix, so the first matching folder is used when
            // the name occurs more than once.
            string beforeDirectoryPattern = $@"^(.*?){mDirectorySeparator}";
            string matchDirectoryPattern = $@"({Regex.Escape(directoryToSearch)})";

            string afterPattern = $@"(?:{mDirectorySeparator}(.*))?"; // don't consume last '\' so subsequent match picks it up
            string fullPattern = $@"{beforeDirectoryPattern}{matchDirectoryPattern}{afterPattern}$";

            MatchCollection matches = Regex.Matches(fullPath, fullPattern, RegexOptions.IgnoreCase);
            // last group is where the match occurs such that it is last
            if (matches.Count == 1 && matches[0].Groups.Count == 4)
            {
                // An empty prefix, as in a path that begins with the separator and then the
                // searched name, is treated as no match.
                string foundRoot = matches[0].Groups[1].Value;
                if(!string.IsNullOrEmpty(foundRoot))
                {
                    success = true;
                    // A separator is appended so the DirectoryInfo names the root folder itself
                    // rather than a partial name.
                    rootPath = new DirectoryInfo($"{foundRoot}{Path.DirectorySeparatorChar}");
                    remainingPath = matches[0].Groups[3].Value;
                }
            }

            return success;
        }

        /// <summary>
        /// Checks to see if the messaging host is running
        /// This is to be used by the advanced events to see if the events may be lagging.
        /// </summary>
        private static bool IsMessagingHostRunning(BrowserType browserType)
        {
            const string CLASS_NAME = "BrowserHelper.IsMessagingHostRunning";
            bool retVal = false;

            // The mutex name is built from the browser type name, so it must stay in step with
            // GetMutexName and whatever creates the mutex.
            string mutexName = GetMutexName(browserType.ToString());
            try
            {
                // Only existence matters, so the opened handle is disposed at once and the mutex
                // is never waited on.
                Mutex.OpenExisting(mutexName).Dispose();
                retVal = true;
            }
            catch(UnauthorizedAccessException ex)
            {
                // The named mutex exists, but the user does not have the security access required to use it.
                Diagnostic.TraceWarning(TraceCategory.WEB, $"{CLASS_NAME}: {ex.GetType()} thrown when accessing {mutexName} mutex. " +
                                          $"This exception indicates {browserType} is running.");
                retVal = true;
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // A missing mutex is the normal "not running" case and returns false, letting
                // IsBrowserRunning fall back to the window scan.
                Diagnostic.TraceVerbose(TraceCategory.WEB, CLASS_NAME + ": " + mutexName + " mutex does not exist. Checking top-level windows.");
            }
            catch (Exception ex)
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, $"{CLASS_NAME}: Failed to find {mutexName} mutex. {ex.GetType()} occurred.");
                Diagnostic.PublishException(ex);
            }

            // Any other exception is published and also yields false, so the window scan still
            // runs.
            return retVal;
        }
    }
}
