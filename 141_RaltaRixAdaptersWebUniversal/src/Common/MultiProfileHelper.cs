/*
 * Builds per-browser-type names for the machine-wide event, mutex and IPC server used by
 * multi-profile connections. It also reads the profile folder and user data directory for an
 * adapter: a matching switch in the adapter's additional command-line arguments takes precedence
 * over the adapter's own property.
 */
using System.Text.RegularExpressions;
using System;
using RaltaRix.Adapters.Web.Universal.Service;

namespace RaltaRix.Adapters.Web.Universal.Common;

public static class MultiProfileHelper
{
    public const String PROFILE_DIRECTORY_ARGUMENT = "--profile-directory=";
    public const String USER_DATA_DIR_ARGUMENT = "--user-data-dir=";
    public const String BYPASS_MULTIPROFILE_KEY = "BypassMultiProfile";
    public const Int32 MUTEX_SETUP_TIMEOUT = 200; // Ensuring that the handshake code will not lockdown the adapter
    public const Int32 MULTIPROFILE_SET_TIMEOUT = 300;

    #region Profile Event and Mutex names

    /// <summary>
    /// This is the notification event for a specific Connection given a profile identifier
    /// </summary>
    /// <param name="browserType"></param>
    /// <returns></returns>
    public static String GetProfileEventName(BrowserType browserType) =>
        $"Torrovio_2_{browserType}_ProfileSupported_Event";

    /// <summary>
    /// This is a machine-wide mutex for gating/serializing MultiProfile connections for each BrowserType.
    /// </summary>
    /// <param name="browserType"></param>
    /// <returns></returns>
    public static String GetProfileMutexName(BrowserType browserType) =>
        $"Torrovio_2_{browserType}_ProfileSupported_Mutex";

    public static String GetProfileRPCServerName(BrowserType browserType) =>
        $"Torrovio_2_{browserType}_IpcServer";

    /// <summary>
    /// The window handle is added in uppercase hex without leading zeros. For example, infix "abc"
    /// and handle 0x1A2B give "abc_1A2B".
    /// </summary>
    public static String GetProfileInfixName(String legacyInfixName, IntPtr windowHandle) =>
        $"{legacyInfixName}_{windowHandle.ToInt64():X}";

    #endregion Profile Event and Mutex names

    #region Profiles and User Data Directories

    public static string GetArgument(string arguments, string argumentKey) =>
        GetArgumentOrProperty(arguments, argumentKey, string.Empty);

    public static String GetProfile(UniversalWebAdapter adapter) =>
        GetArgumentOrProperty(adapter.AdditionalArguments, PROFILE_DIRECTORY_ARGUMENT, adapter.Profile);

    public static String GetUserDataDirectory(UniversalWebAdapter adapter)
    {
        String userDataDirectory = GetArgumentOrProperty(adapter.AdditionalArguments, USER_DATA_DIR_ARGUMENT, adapter.UserDataDirectory);
        // The property value may be null. Only a non-null value gets its %VAR% references expanded
        // before the trailing slash is removed.
        if (userDataDirectory != null)
        {
            userDataDirectory = Environment.ExpandEnvironmentVariables(userDataDirectory);
        }

        return BrowserHelper.RemoveTrailingSlash(userDataDirectory);
    }

    public static String GetLockingMutexName(BrowserType browserType) =>
        $"Torrovio_2_{browserType}_ProfileLocking_Mutex";

    private static String GetArgumentOrProperty(String additionalArguments, String argumentKey, String property)
    {
        if (!String.IsNullOrEmpty(additionalArguments))
        {
            // Matches the key followed by either a double-quoted value or a run of non-whitespace;
            // only the first occurrence is used. For example, --profile-directory="Profile 1"
            // gives Profile 1 with the quotes trimmed, and --user-data-dir=D:\x gives D:\x.
            String profileRegex = argumentKey + @"(\""[^\""]*\""|\S+)";
            Match match = Regex.Match(additionalArguments, profileRegex);
            if (match.Success)
            {
                return match.Groups[1].Value.Trim('"');
            }
        }

        // Reached when the arguments are null or empty, or when the switch is absent.
        return property;
    }

    #endregion Profiles and User Data Directories
}
