/*
 * Supplies the fixed names and argument parsing used to run a browser with several profiles. The
 * name builders embed the BrowserType value, so each browser gets its own event, mutex and IPC
 * server name. GetProfileInfixName appends a window handle in hex to an existing infix, and
 * GetArgument pulls the value of a single switch, quoted or unquoted, out of a command line.
 * ProfileConnectionData is a plain mutable record that ties a browser window and process to a
 * profile name and user data location.
 */
using RaltaRix.Adapters.Web.Universal.Service;
using System;
using System.Text.RegularExpressions;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    /// <summary>
    /// Helper for supporting multi-profiles in Chrome
    /// </summary>
    public static class MultiProfileHelper
    {
        // parameter identifiers
        public const string PROFILE_DIRECTORY_ARGUMENT = "--profile-directory=";

        public const string USER_DATA_DIR_ARGUMENT = "--user-data-dir=";

        public const string BYPASS_MULTIPROFILE_KEY = "BypassMultiProfile";

        // time outs
        public const int MUTEX_SETUP_TIMEOUT = 200;

        public const int MULTIPROFILE_SET_TIMEOUT = 300;

        /// <summary>
        /// Gets Wait handle event name
        /// </summary>
        /// <returns> Profile supported event name Name</returns>
        public static string GetProfileEventName(BrowserType browserType)
        {
            // The enum value's name forms the middle segment. The event, mutex and IPC server
            // names share the same prefix and browser segment and differ only in their last part.
            return $"Torrovio_2_{browserType}_ProfileSupported_Event";
        }

        /// <summary>
        /// Gets Mutex name
        /// </summary>
        /// <returns> Mutex name</returns>
        public static string GetProfileMutexName(BrowserType browserType)
        {
            return $"Torrovio_2_{browserType}_ProfileSupported_Mutex";
        }

        /// <summary>
        /// Gets Ipc server name used for RPC communication between Profile Id Provider and Browser
        /// </summary>
        /// <returns> Ipc Server Name</returns>
        public static string GetProfileRPCServerName(BrowserType browserType)
        {
            return $"Torrovio_2_{browserType}_IpcServer";
        }

        /// <summary>
        /// Gets profile name to by appended to Connection Data infix
        /// </summary>
        /// <returns> Profile infix name</returns>
        public static string GetProfileInfixName(string legacyInfixName, IntPtr windowHandle)
        {
            // The handle is formatted as upper-case hex of its 64-bit value, with no leading zeros
            // or 0x: infix "Data" and handle 0x1A2B give "Data_1A2B".
            return $"{legacyInfixName}_{windowHandle.ToInt64():X}";
        }

        /// <summary>
        /// Get interested argument from commandline arguments using regular expressions
        /// </summary>
        /// <param name="arguments">Complete command line arguments</param>
        /// <param name="argumentKey">Argument whose value if needed</param>
        /// <returns>Value of the Argument</returns>
        public static string GetArgument(string arguments, string argumentKey)
        {
            // Returns an empty string when the command line is null, empty or lacks the switch.
            return GetArgumentOrProperty(arguments, argumentKey, string.Empty);
        }     

        /// <summary>
        /// Get value from launch attributes or application properties for the given key
        /// </summary>
        /// <param name="additionalArguments">User provided arguments</param>
        /// <param name="argumentKey">Interested argument</param>
        /// <param name="property">Property in build configuration</param>
        /// <returns>Interested argument value</returns>
        private static string GetArgumentOrProperty(string additionalArguments, string argumentKey, string property)
        {
            if (!string.IsNullOrEmpty(additionalArguments))
            {
                // The key is inserted as regex text without escaping and must be followed directly
                // by its value: either a double-quoted run, which may contain spaces, or a run of
                // non-whitespace. Example: key "--profile-directory=" in "--x
                // --profile-directory="Profile 1" --y" captures the quoted "Profile 1".
                string profilepattern = $"{argumentKey}(\\\"[^\\\"]*\\\"|\\S+)";
                var userDataDir = Regex.Match(additionalArguments, profilepattern);

                if (userDataDir.Success)
                {
                    // Only the first occurrence is used, and Trim removes the surrounding quotes,
                    // so the example yields Profile 1 without quotes.
                    return userDataDir.Groups[1].Value.Trim('"');
                }
            }

            return property;
        }
    }

    /// <summary>
    /// User Data Info for Chrome
    /// </summary>
    public class ProfileConnectionData
    {
        /// <summary>
        /// Create a user data info for Chrome
        /// </summary>
        public ProfileConnectionData(
            IntPtr hwnd, int browserProcessId, string profileName, UserDataLocationInfo userDataLocationInfo, string actualUserDataPath)
        {
            this.Hwnd = hwnd;
            this.BrowserProcessId = browserProcessId;
            this.ProfileName = profileName;
            this.UserDataLocationInfo = userDataLocationInfo;
            this.ActualUserDataPath = actualUserDataPath;
        }

        public IntPtr Hwnd { get; set; }
        public int BrowserProcessId { get; set; }
        public string ProfileName { get; set; }
        public UserDataLocationInfo UserDataLocationInfo { get; set; }
        public string ActualUserDataPath { get; set; }
        /// <summary>
        /// Not set by the constructor, so it holds the enum's default until a caller assigns it;
        /// ToString shows it in the trace prefix.
        /// </summary>
        public BrowserType BrowserType { get; set; }

        public string GetUserDataDirectory()
        {
            // Passes ActualUserDataPath through BrowserHelper.RemoveTrailingSlash;
            // UserDataLocationInfo is not consulted.
            return BrowserHelper.RemoveTrailingSlash(ActualUserDataPath);
        }

        /// <summary>
        /// Data for tracing purpose
        /// </summary>
        public override string ToString()
        {
            // Produces text such as [Chrome_1A2B] Pid=42, Profile="Default", followed by the
            // quoted path and the location info in parentheses, with the handle in upper-case hex.
            return $"[{BrowserType}_{this.Hwnd.ToInt64():X}] Pid={BrowserProcessId}, Profile=\"{ProfileName}\", " +      // HWND Id and browser name
                $"\"{ActualUserDataPath}\" ({this.UserDataLocationInfo})";
        }
    }
}
