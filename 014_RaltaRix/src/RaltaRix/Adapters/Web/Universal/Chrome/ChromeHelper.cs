/*
 * Locates the Chrome executable through the Windows registry App Paths entry. It also exposes the
 * window-class, process-name and policy-path constants that other browser code uses to recognise
 * Chrome. GetChromePath searches the local-machine hive first and falls back to the current-user
 * hive, each time through GetChromePathFromRegistry, which also retries the Wow6432Node path from
 * a 64-bit process. IsChromeInstalled reduces that lookup to a yes or no answer, and
 * IsChromeRunning hands the class-name prefix and process name to BrowserHelper.
 */
using System;
using Microsoft.Win32;
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Diagnostics;
using System.IO;

namespace RaltaRix.Adapters.Web.Universal.Chrome
{
    /// <summary>
    /// Helper for checking Chrome browser details
    /// </summary>
    public static class ChromeHelper
    {
        private const string CHROME_REGISTRY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe";
        private const string CHROME_REGISTRY_PATH_WOW = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe";

        private const string CHROME_ARGS = "--new-window {0}";

        /// <summary>
        /// Exact class of a top-level browser frame. ChromeWindowFinder passes it to the base
        /// finder, which compares it with ordinal string equality, so windows of the same prefix
        /// with another numeric suffix are not candidates.
        /// </summary>
        public const string MAIN_CHROME_BROWSER_WINDOW_CLASS = "Chrome_WidgetWin_1";

        /// <summary>
        /// Prefix without the trailing number, handed to BrowserHelper.IsBrowserRunning by
        /// IsChromeRunning in place of the exact main-window class.
        /// </summary>
        public const string BASE_CHROME_BROWSER_WINDOW_CLASS = "Chrome_WidgetWin_";

        // NAME OF CONTENT WINDOW IN WINDOWING SYSTEM (as opposed to in process list)
        public const string CHROME_DOCUMENT_WINDOW_CONTAINER_CLASS_NAME = "Chrome_RenderWidgetHostHWND";

        // Specifies the name of the User Data directory that contains the user's profile settings (for example, bookmarks, browsing history, and so on).  This name, when appended
        // to the Local Settings/Application Data directory, specifies the full path to the User Data directory.   
        public const string DEFAULT_RELATIVE_CHROME_USER_DATA_DIR_PATH = @"Google\Chrome\User Data";

        public const string CHROME_GROUP_POLICY_REGISTRY_PATH = @"SOFTWARE\Policies\Google\Chrome";
        public const string CHROME_GROUP_POLICY_REGISTRY_PATH_WOW = @"SOFTWARE\WOW6432Node\Policies\Google\Chrome";

        /// <summary>
        /// Process name without extension, compared case-insensitively with Process.ProcessName by
        /// the window finder.
        /// </summary>
        public const string CHROME_BASE_PROCESS_NAME = "chrome";
        public static bool IsChromeRunning => BrowserHelper.IsBrowserRunning(BASE_CHROME_BROWSER_WINDOW_CLASS, BrowserType.Chrome, CHROME_BASE_PROCESS_NAME);

        /// <summary>
        /// Check if chrome browser is installed
        /// </summary>
        /// <returns> true if installed else false</returns>
        public static bool IsChromeInstalled()
        {
            // Any non-empty registry value counts as installed; the file it names is not checked
            // for existence.
            return !string.IsNullOrEmpty(GetChromePath());
        }


        /// <summary>
        /// Gets the location of chrome exe on this machine
        /// </summary>
        /// <returns>Chrome executable location</returns>
        public static string GetChromePath()
        {
            // check HKLM first
            string chromePath = GetChromePathFromRegistry(Microsoft.Win32.Registry.LocalMachine);

            // if chrome path is not found there then check HKCU
            if (string.IsNullOrEmpty(chromePath))
            {
                chromePath = GetChromePathFromRegistry(Microsoft.Win32.Registry.CurrentUser);
            }

            return chromePath;
        }

        /// <summary>
        /// Returns the App Paths default value under the given hive, or an empty string when the
        /// key or value is missing; it never returns null.
        /// </summary>
        private static string GetChromePathFromRegistry(RegistryKey key)
        {
            string methodMessageDesc = "ChromeHelper.GetChromePathFromRegistry";

            string chromePath = string.Empty;

            // Open the registry path and get the value
            RegistryKey chromeKey = key.OpenSubKey(CHROME_REGISTRY_PATH);
            try
            {
                // Not found -- could be 64-bit processing to 32-bit registry
                if (chromeKey == null && IntPtr.Size == 8)
                {
                    Diagnostic.TraceVerbose(
                      TraceCategory.WEB,
                      $"{methodMessageDesc}: Chrome product location not found at {Path.Combine(key.Name, CHROME_REGISTRY_PATH)} " +
                        "for 64 bit runtime host.  Trying Wow6432Node");
                    chromeKey = key.OpenSubKey(CHROME_REGISTRY_PATH_WOW);

                    if (chromeKey == null)
                    {
                        Diagnostic.TraceVerbose(
                            TraceCategory.WEB, $"{methodMessageDesc}: Chrome product location not found at " +
                                $"{Path.Combine(key.Name, CHROME_REGISTRY_PATH_WOW)}");
                    }
                }

                // check default value
                if (chromeKey != null)
                {
                    // A default value that exists but is not a string makes the as-cast yield
                    // null, which the final ?? turns into an empty string.
                    chromePath = chromeKey.GetValue(null) as string;
                    if (!string.IsNullOrEmpty(chromePath))
                    {
                        Diagnostic.TraceInfo(TraceCategory.WEB, $"{methodMessageDesc}: Chrome product location is '{chromePath}'");
                    }
                    else
                    {
                        Diagnostic.TraceError(
                          TraceCategory.WEB, $"{methodMessageDesc}: Chrome product location was found at {chromeKey.Name}, " +
                            $"but '(Default)' did not exist or did not contain a value");
                    }
                }
            }
            finally
            {
                // Closes whichever key ended up open, including the Wow6432Node one, even if
                // tracing throws.
                chromeKey?.Close();
            }

            return chromePath ?? string.Empty;
        }

    }
}
