/*
 * Works out where Chromium-style browser profiles live on disk and whether the browser is running.
 * A user data folder is chosen in order: a group-policy registry value, then a caller-given path,
 * then the default under local app data. It is then either used as is or mapped onto every folder
 * under the users root, and each folder is scanned for profile subfolders. Running state comes
 * first from a global named mutex and then from a scan of top-level windows. When the process's
 * profile does not share the public user's parent folder, paths are redirected to the public user
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Web.Universal.Common
{
	public static class BrowserHelper
	{
		private const string CLASS_NAME = "BrowserHelper";

		private const string USER_DATA_DIR_GROUP_POLICY_NAME = "UserDataDir";
		/// <summary>
		/// Regex-escaped directory separator, for example a doubled backslash on Windows, used to
		/// build the path patterns below.
		/// </summary>
		private static string mDirectorySeparator = Regex.Escape(string.Format("{0}", Path.DirectorySeparatorChar));
		private const string LOCAL_EXT_SETTINGS = "Local Extension Settings";
		private const string EXTENSION_FOLDER = "Extensions";

		/// <summary>
		/// Checks the messaging-host mutex first, which avoids enumerating windows. Otherwise it
		/// looks for a top-level window whose class starts with windowClassName and whose owning
		/// process name matches browserProcessName, ignoring case.
		/// </summary>
		public static bool IsBrowserRunning(string windowClassName, BrowserType browserType, string browserProcessName)
		{
			const string methodName = CLASS_NAME + ".IsBrowserRunning";
			bool isRunning = IsMessagingHostRunning(browserType);

			if (!isRunning)
			{
				ICollection<IntPtr> topLevelWindows = Win32Helper.GetTopLevelWindows(true);
				foreach (IntPtr hwnd in topLevelWindows)
				{
					string wclassName = WindowHelper.GetWindowClassName(hwnd);
					if (wclassName.StartsWith(windowClassName))
					{
						try
						{
							// A window's process can exit between enumeration and this lookup, so
							// a failure is only logged and the loop moves on to the next window.
							Process p = Process.GetProcessById(WindowHelper.GetProcessIdByHandle(hwnd));
							string processName = p.ProcessName;
							if (processName.Equals(browserProcessName, StringComparison.OrdinalIgnoreCase))
							{
								isRunning = true;
								break;
							}
						}
						catch (Exception e)
						{
							Diagnostic.TraceError(TraceCategory.WEB, "Exception Thrown. " + WindowHelper.HwndToString(hwnd));
							Diagnostic.PublishException(TraceCategory.WEB, e);
						}
					}
				}
			}
			return isRunning;
		}

		public static string GetMutexName(string infixName)
		{
			// Example: infix "Chrome" gives "Global\Torrovio_2_.Chrome.MessagingHostRunning". The
			// Global\ prefix puts the mutex in the session-wide kernel namespace, so it is visible
			// from other sessions.
			return @"Global\" + "Torrovio_2_." + infixName + ".MessagingHostRunning";
		}

		/// <summary>
		/// Gets a list of all profiles on the machine
		/// </summary>
		/// <param name="browserType">The type of browser</param>
		/// <returns>The list of possible user profiles</returns>
		public static List<DirectoryInfo> GetAllUserProfileLocations(BrowserType browserType)
		{
			string userDataPath = "";
			return GetProfileLocationsInternal(browserType, ProfileSearchType.IncludeAllUsers, ref userDataPath,
				out UserDataLocationInfo userDataLocationInfo);
		}

		/// <summary>
		/// Gets all profile from the specified user
		/// </summary>
		/// <param name="browserType">The current browser type</param>
		/// <param name="userDataPath">The possible user\AppData\Local path to use</param>
		/// <returns>The list of user profiles</returns>
		// ReSharper disable once MemberCanBePrivate.Global
		public static List<DirectoryInfo> GetProfileLocations(BrowserType browserType, string userDataPath = "")
		{
			// Scans only the resolved folder and returns profile folders themselves (those with an
			// Extensions child), discarding the location kind.
			return GetProfileLocationsInternal(browserType, ProfileSearchType.Default, ref userDataPath, out UserDataLocationInfo _);
		}

		public static List<DirectoryInfo> GetProfileLocations(BrowserType browserType, ref string userDataPath,
			out UserDataLocationInfo userDataLocationInfo)
		{
			// Returns the "Local Extension Settings" folders instead of the profiles. It also
			// hands back the resolved path and the location kind it came from.
			return GetProfileLocationsInternal(browserType, ProfileSearchType.LocalExtensionSettings, ref userDataPath,
				out userDataLocationInfo);
		}

		public static string GetLocalOrPublicPath(Environment.SpecialFolder specialFolder)
		{
			string localUserPath = Environment.GetFolderPath(specialFolder);

			if (!IsLocalUser())
			{
				// The app pool is running on the remote user, but we're running as a local user.
				// Change the path to the public user
				string userPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				localUserPath = Regex.Replace(localUserPath,
					Regex.Escape(userPath), GetPublicUserPath(), RegexOptions.IgnoreCase);
			}

			return localUserPath;
		}

		/// <summary>
		/// Gets the default user data location based off the browser type:
		/// Chrome: %LOCALAPPDATA%\Google\Chrome\User Data
		/// EdgeChromium: %LOCALAPPDATA%\Microsoft\Edge\User Data
		/// </summary>
		/// <param name="browserType">The current browser type</param>
		/// <returns>The default location</returns>
		public static string GetDefaultUserDataPath(BrowserType browserType)
		{
			// Requires the folder path of the current user since we're impersonating
			string localApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			if (!IsLocalUser())
			{
				// The app pool is running on the remote user, but we're running as a local user.
				// Change the path to the public user
				localApplicationData = GetLocalOrPublicAppData();
			}

			if (browserType == BrowserType.Chrome)
			{
				return Path.Combine(localApplicationData, "Google\\Chrome\\User Data");
			}

			if (browserType == BrowserType.Edge)
			{
				return Path.Combine(localApplicationData, "Microsoft\\Edge\\User Data");
			}

			// Any other browser type is rejected, the same rule GetRegistryUserDataPath keeps.
			throw new ArgumentException($"Browser type: {browserType} must be Chrome or Edge");
		}

		public static string GetRegistryUserDataPath(BrowserType browserType, RegistryKey key)
		{
			const string methodName = CLASS_NAME + ".GetRegistryUserDataPath";

			string userDataPath = string.Empty;
			RegistryKey rootChromeKey = null;

			string chromePolicyLocation = string.Empty;
			string chromePolicyLocationWow = string.Empty;
			if (browserType == BrowserType.Chrome)
			{
				chromePolicyLocation = @"SOFTWARE\Policies\Google\Chrome";
				chromePolicyLocationWow = @"SOFTWARE\WOW6432Node\Policies\Google\Chrome";
			}
			else if (browserType == BrowserType.Edge)
			{
				chromePolicyLocation = @"SOFTWARE\Policies\Microsoft\Edge";
				chromePolicyLocationWow = @"SOFTWARE\WOW6432Node\Policies\Microsoft\Edge";
			}
			else
			{
				// Thrown before the try block, so no key has been opened yet.
				throw new ArgumentException($"Browser type: {browserType} must be Chrome or Edge");
			}

			try
			{				
				// Exceptions from OpenSubKey are not caught here and reach the caller; the finally
				// block still runs.
				rootChromeKey = key.OpenSubKey(chromePolicyLocation);

				// A 64-bit process sees the native view, so the 32-bit policy copy is tried under
				// WOW6432Node. A 32-bit process has no second place to try.
				if (rootChromeKey == null && IntPtr.Size == 8) // 64-bit app, 32-bit registry key
				{
					Diagnostic.TraceVerbose(TraceCategory.WEB,
						$"{methodName}: {browserType} group policy registry not found at " +
						Path.Combine(key.Name, chromePolicyLocation) +
						" for 64 bit runtime host.  Trying Wow6432Node");

					rootChromeKey = key.OpenSubKey(chromePolicyLocationWow);
					if (rootChromeKey == null)
					{
						Diagnostic.TraceVerbose(TraceCategory.WEB,
							$"{methodName}: {browserType} group policy registry not found at " +
							Path.Combine(key.Name, chromePolicyLocationWow));
					}
				}
				else if (rootChromeKey == null && IntPtr.Size == 4) // 32-bit app and 32-bit registry key
				{
					Diagnostic.TraceVerbose(TraceCategory.WEB,
						$"{methodName}: {browserType} group policy registry not found at " +
						Path.Combine(key.Name, chromePolicyLocation) + " for 32 bit runtime host.");
				}

				if (rootChromeKey != null)
				{
					// Returns an empty string, not null, when the key or the value is missing or
					// is not a string, so callers test with IsNullOrEmpty.
					userDataPath = rootChromeKey.GetValue(USER_DATA_DIR_GROUP_POLICY_NAME) as string;

					if (!string.IsNullOrEmpty(userDataPath))
					{
						Diagnostic.TraceInfo(TraceCategory.WEB, $"{methodName}: {browserType} user data directory group policy is '{userDataPath}'");
						return userDataPath ?? string.Empty;
					}

					Diagnostic.TraceInfo(TraceCategory.WEB,
						$"{methodName}: {browserType} group policy location existed at {rootChromeKey.Name}, but " +
						$"'{USER_DATA_DIR_GROUP_POLICY_NAME}' did not exist or did not contain a value");
				}
			}
			finally
			{
				rootChromeKey?.Close();
			}

			return userDataPath ?? string.Empty;
		}

		public static string RemoveTrailingSlash(string path)
		{
			// Adding a separator makes GetDirectoryName return the path itself rather than its
			// parent, for example "C:\a\b" gives "C:\a\b".
			return Path.GetDirectoryName(path + Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Finds profile from the specified user data directory
		/// </summary>
		/// <param name="userDataDirectory">The user data directory</param>
		/// <param name="profileSearch">The type of profiles to return</param>
		/// <returns>The list of user profiles</returns>
		private static List<DirectoryInfo> GetProfileFromFolderIdentifier(DirectoryInfo userDataDirectory,
			ProfileSearchType profileSearch)
		{
			var profilePaths = new List<DirectoryInfo>();
			DirectoryInfo[] allSubDirectories = new DirectoryInfo[] { };

			// Get all files and subfolders in the current directory
			try
			{
				allSubDirectories = userDataDirectory.GetDirectories();
			}
			catch (Exception e)
			{
				Diagnostic.TraceInfo(TraceCategory.WEB,
					$"Skipping \"{userDataDirectory}\": {e.Message}");
			}

			foreach (DirectoryInfo subDir in allSubDirectories)
			{
				try
				{
					// The flag picks both the child folder that marks a profile and what is
					// returned: the "Local Extension Settings" folder itself, or else the profile
					// folder.
					bool localSettings = profileSearch.HasFlag(ProfileSearchType.LocalExtensionSettings);
					string searchPath = localSettings ? LOCAL_EXT_SETTINGS : EXTENSION_FOLDER;
					// GetDirectories with a search pattern also throws when subDir is missing.
					// Only access denial is caught, so other I/O errors leave the method.
					var subSubCount = subDir.GetDirectories(searchPath).Count();
					if (subSubCount > 0)
					{
						profilePaths.Add(localSettings ?
							new DirectoryInfo(Path.Combine(subDir.FullName, LOCAL_EXT_SETTINGS)) : 
							subDir);
					}
				}
				catch (UnauthorizedAccessException e)
				{
					Diagnostic.TraceInfo(TraceCategory.WEB,
						$"Skipping {subDir}: {e.Message}");
				}
			}

			return profilePaths;
		}

		private static List<DirectoryInfo> GetProfileLocationsInternal(BrowserType browserType, ProfileSearchType profileSearch,
			ref string userDataPath, out UserDataLocationInfo userDataLocationInfo)
		{
			var profilePaths = new List<DirectoryInfo>();

			// Can replace the caller's path with a registry or default path; because the parameter
			// is ref, the caller sees the final value.
			GetUserDataPathInfo(browserType, ref userDataPath, out userDataLocationInfo);

			if (string.IsNullOrEmpty(userDataPath))
			{
				throw new ArgumentNullException(nameof(userDataPath), $"User data directory does not exist");
			}

			List<DirectoryInfo> userRootDirs;
			if (profileSearch.HasFlag(ProfileSearchType.IncludeAllUsers))
			{
				// Maps the resolved path onto every user folder, so registry variables are
				// expanded inside that method instead of here.
				userRootDirs = GetAllUserRootProfilePaths(userDataPath, userDataLocationInfo);
			}
			else
			{
				// Expand environment variables if the original path exists in the registry
				if (userDataLocationInfo == UserDataLocationInfo.Registry)
				{
					// Registry policy values may hold variables; the true argument here differs
					// from the false used for the all-users case.
					userDataPath = ChromiumPolicyPathParser.ExpandVariables(userDataPath, true);
				}

				userRootDirs = new List<DirectoryInfo> { new DirectoryInfo(userDataPath) };
			}

			foreach (var dirInfo in userRootDirs)
			{
				profilePaths.AddRange(GetProfileFromFolderIdentifier(dirInfo, profileSearch));
			}

			return profilePaths;
		}

		private static List<DirectoryInfo> GetAllUserRootProfilePaths(string currentUserDataPath, UserDataLocationInfo userDataLocationInfo)
		{
			var allUserPaths = new List<DirectoryInfo>();
			var publicUserDirInfo = new DirectoryInfo(GetPublicUserPath());
			// Default root is the parent of the public user folder, typically C:\Users. Both
			// branches below may replace it.
			var rootUserPath = publicUserDirInfo.Parent; //C:\Users

			string pathFromUserDir = null;
			string fullPath = currentUserDataPath;

			// Assume the root user is the public user
			// Find the relative path from the "current" user
			if (userDataLocationInfo != UserDataLocationInfo.Registry)
			{
				// Relative path from the current (or public) user folder, with rootUserPath set to
				// that folder's parent.
				pathFromUserDir = GetRelativeUserDataPath(currentUserDataPath, out rootUserPath);
			}
			// Find the "{UserName}" relative path
			else
			{
				// Expand environment variables so the path doesn't include environment variables in the path
				fullPath = ChromiumPolicyPathParser.ExpandVariables(currentUserDataPath, false);
				// When the path holds the user-name variable, the folder before it becomes the
				// root and the rest becomes the per-user relative path.
				if (GetSurroundingPath(fullPath, ChromiumPolicyPathParser.UserNameVar, out DirectoryInfo foundRootPath, out string foundRemainingPath))
				{
					rootUserPath = foundRootPath;
					pathFromUserDir = foundRemainingPath;
				}
				else
				{
					// Otherwise it strips the root plus one user folder; a path outside the root
					// gives null.
					pathFromUserDir = GetRemainingPath(fullPath, rootUserPath.FullName);
				}
			}

			// Not in the UserDataPath folder structure, all users would apply
			if (pathFromUserDir == null)
			{
				// The path is not tied to a user folder, so the single expanded path serves for
				// all users.
				allUserPaths.Add(new DirectoryInfo(fullPath));
				return allUserPaths;
			}

			// Joins each folder under the root with the relative path and keeps only those that
			// exist. Public, Default and similar folders are included whenever the path exists in
			// them.
			foreach (var currentUser in rootUserPath.GetDirectories())
			{
				string currentRootUserProfile = Path.Combine(currentUser.FullName, pathFromUserDir);
				try
				{
					// Add all other user proifles
					if (Directory.Exists(currentRootUserProfile))
					{
						allUserPaths.Add(new DirectoryInfo(currentRootUserProfile));
					}
				}
				// No access for the path, ignore
				catch { }
			}

			return allUserPaths;
		}

		private static void GetUserDataPathInfo(BrowserType browserType, ref string userDataPath,
			out UserDataLocationInfo userDataLocationInfo)
		{
			// Precedence: HKLM policy, then HKCU policy, then a caller-supplied path (tagged
			// CommandLine), then the browser default. A policy value overrides a path passed in by
			// the caller.
			userDataLocationInfo = UserDataLocationInfo.Default;
			// Try to get from HKLM and HKCU
			var regUserDataPath = GetRegistryUserDataPath(browserType, Registry.LocalMachine);
			if (string.IsNullOrEmpty(regUserDataPath))
			{
				regUserDataPath = GetRegistryUserDataPath(browserType, Registry.CurrentUser);
			}

			if (!string.IsNullOrEmpty(regUserDataPath))
			{
				userDataLocationInfo = UserDataLocationInfo.Registry;
				userDataPath = regUserDataPath;
			}
			else if (!string.IsNullOrEmpty(userDataPath))
			{
				userDataLocationInfo = UserDataLocationInfo.CommandLine;
			}

			if (string.IsNullOrEmpty(userDataPath))
			{
				// Reached with the Default kind, or with CommandLine when a non-empty path was
				// passed.
				userDataPath = GetDefaultUserDataPath(browserType);
			}
		}

		private static string GetPublicUserPath()
		{
			// The public user folder is taken as the parent of the shared Documents folder.
			string publicUserPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
			var parentDir = Directory.GetParent(publicUserPath);
			return parentDir.FullName;
		}

		private static string GetLocalOrPublicAppData()
		{
			return GetLocalOrPublicPath(Environment.SpecialFolder.LocalApplicationData);
		}

		private static bool IsLocalUser()
		{
			string publicUserPath = GetPublicUserPath();
			string userPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

			// If both directories are not the same, the current user is not the local user
			return Directory.GetParent(publicUserPath)?.FullName == Directory.GetParent(userPath)?.FullName;
		}

		private static string GetRelativeUserDataPath(string currentUserDataPath, out DirectoryInfo rootUserFolder)
		{
			string userDataPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile); // %USERPROFILE%
			if (!IsLocalUser())
			{
				// The app pool is running on the remote user, but we're running as a local user.
				// Change the path to the public user
				userDataPath = GetPublicUserPath();
			}

			var userDir = new DirectoryInfo(userDataPath);
			// Parent of the profile folder, the folder that holds every user's folder.
			rootUserFolder = userDir.Parent;

			// Make the userDataPath path relative to what is in the registry
			return PathEx.MakeRelativePath(currentUserDataPath, userDataPath);
		}

		private static string GetRemainingPath(string fullPath, string basePath)
		{
			// Ensure we're case insensitive and the basePath isn't a prefix in the fullPath
			string removePrefixPath = Regex.Escape(basePath) + mDirectorySeparator;
			// Matches one user folder name, using a literal backslash instead of
			// mDirectorySeparator.
			string removeFirstEntryPath = "[^\\\\]+" + mDirectorySeparator;
			string remain = Regex.Replace(fullPath, removePrefixPath + removeFirstEntryPath, string.Empty, RegexOptions.IgnoreCase);

			return remain == fullPath ? null : remain;
		}

		private static bool GetSurroundingPath(string fullPath, string directoryToSearch, out DirectoryInfo rootPath, out string remainingPath)
		{
			bool found = false;
			rootPath = null;
			remainingPath = null;

			string startPath = "^(.*?)" + mDirectorySeparator;
			string endPath = "(" + Regex.Escape(directoryToSearch) + ")";
			string optionalRemainingPath = "(?:" + mDirectorySeparator + "(.*))?";
			// Pattern: the shortest prefix, a separator, the searched name, then an optional
			// separator and the rest to the end. For D:\Data\V\Profiles with V searched, group 1
			// is D:\Data and group 3 is Profiles.
			var rootRegex = startPath + endPath + optionalRemainingPath + "$";

			var matches = Regex.Matches(fullPath, rootRegex, RegexOptions.IgnoreCase);

			// 0 is the whole match
			if (matches.Count == 1 && matches[0].Groups.Count == 4)
			{
				var matchedPath = matches[0].Groups[1].Value;
				// If zero we found it at at the beginning, therefore not relative and we don't care
				if (!string.IsNullOrEmpty(matchedPath))
				{
					found = true;
					// The trailing separator makes DirectoryInfo treat the prefix as a folder, for
					// example D:\Data\.
					rootPath = new DirectoryInfo(matchedPath + Path.DirectorySeparatorChar);
					remainingPath = matches[0].Groups[3].Value;
				}
			}

			return found;
		}

		/// <summary>
		/// Determines whether the browser messaging host is currently running
		/// </summary>
		/// <param name="browserType">The current browser type</param>
		/// <returns>True if running, false otherwise</returns>
		private static bool IsMessagingHostRunning(BrowserType browserType)
		{
			const string methodName = CLASS_NAME + ".IsMessagingHostRunning";
			bool isRunning = false;
			var mutexName = GetMutexName(browserType.ToString());

			try
			{
				// Only whether the mutex exists matters, so the handle is released at once and no
				// lock is taken.
				Mutex.OpenExisting(mutexName).Dispose();
				isRunning = true; // If we make it here it exists (edge case match where the mutex exists for other reasons)
			}
			catch (UnauthorizedAccessException e) // The mutex exists, but the desktop isn't interactive, which means someone is holding the lock
			{
				// ReSharper disable once HeapView.ObjectAllocation.Evident
				Diagnostic.TraceWarning(TraceCategory.WEB, $"{methodName}: {e.GetType()} thrown when accessing {mutexName} mutex. This exception indicates {browserType} is running.");
				isRunning = true;
			}
			catch (WaitHandleCannotBeOpenedException)
			{
				// Missing mutex is the normal not-running case and leaves isRunning false, so
				// IsBrowserRunning scans windows.
				Diagnostic.TraceVerbose(TraceCategory.WEB, methodName + ": " + mutexName + " mutex does not exist. Checking top-level windows.");
			}
			catch (Exception e)
			{
				// ReSharper disable once HeapView.ObjectAllocation.Evident
				Diagnostic.TraceVerbose(TraceCategory.WEB, $"{methodName}: Failed to find {mutexName} mutex. {e.GetType()} occurred.");
				// Any other failure is logged and counted as not running.
				Diagnostic.PublishException(e);
			}

			// Search by process if the mutex not running
			return isRunning;
		}
	}
}
