/*
 * Finds Chrome for the adapter and provides the names other Chrome code matches on. GetChromePath
 * reads the App Paths entry for chrome.exe, first under HKLM and then under HKCU. For each hive it
 * tries the normal key and, in a 64-bit process, also the Wow6432Node key. IsChromeInstalled and
 * GetChromePathArgs both build on that lookup. The constants give window class names, the process
 * name and policy registry paths. No state is kept between calls.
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
    /// Helper class for Chrome
    /// </summary>
    public static class ChromeHelper
    {

        #region Vars

        /// <summary>
        /// Relative to the hive passed to GetChromePathFromRegistry; the (Default) value of this
        /// key holds the full chrome.exe path.
        /// </summary>
        private const string CHROME_REGISTRY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe";
        /// <summary>
        /// The 32-bit view of the same App Paths key, tried only from a 64-bit process.
        /// </summary>
        private const string CHROME_REGISTRY_PATH_WOW = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe";
        /// <summary>
        /// {0} is a String.Format placeholder for the caller to fill; GetChromePathArgs hands it
        /// back unformatted.
        /// </summary>
        private const string CHROME_ARGS = "--new-window {0}";

        // Note this is for Chrome Version 14.0 to 44.0
        public const string MAIN_CHROME_BROWSER_WINDOW_CLASS = "Chrome_WidgetWin_1";

        // Note this is for Chrome Version 45.0 to Current as of this writing
        public const string BASE_CHROME_BROWSER_WINDOW_CLASS = "Chrome_WidgetWin_";

        // Note this is for Chrome Version 51.0 to Current as of this writing
        public const string CHROME_DOCUMENT_WINDOW_CONTAINER_CLASS_NAME = "Chrome_RenderWidgetHostHWND";

        /// <summary>
        /// A relative path, so it names a real folder only once it is combined with a base folder.
        /// </summary>
        public const string DEFAULT_RELATIVE_CHROME_USER_DATA_DIR_PATH = @"Google\Chrome\User Data";

        /// <summary>
        /// The WOW variant below is the 32-bit registry view of this same policy key.
        /// </summary>
        public const string CHROME_GROUP_POLICY_REGISTRY_PATH = @"SOFTWARE\Policies\Google\Chrome";

        public const string CHROME_GROUP_POLICY_REGISTRY_PATH_WOW = @"SOFTWARE\WOW6432Node\Policies\Google\Chrome";

        /// <summary>
        /// A process name without the .exe extension.
        /// </summary>
        public const string CHROME_BASE_PROCESS_NAME = "chrome";

        #endregion

        #region Properties


        /// <summary>
        /// Computed again on every read and never cached. It passes the class-name prefix rather
        /// than the full Chrome_WidgetWin_1 name.
        /// </summary>
        public static bool IsChromeRunning
        {
            get
            {
                return RaltaRix.Adapters.Web.Universal.Common.BrowserHelper.IsBrowserRunning(BASE_CHROME_BROWSER_WINDOW_CLASS,
                    BrowserType.Chrome,
                    CHROME_BASE_PROCESS_NAME);
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Checks to see if chrome is installed by reading the registry
        /// </summary>
        /// <returns></returns>
        public static bool IsChromeInstalled()
        {
            // Installed here means only that a non-empty path is registered; the file itself is
            // not checked.
            var ffPath = GetChromePath();
            return !String.IsNullOrEmpty(ffPath);
        }

        /// <summary>
        /// Returns Chrome path and args as out parameters
        /// </summary>
        /// <param name="path"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public static bool GetChromePathArgs(out string path, out string arguments)
        {
            var success = false;
            // Assigned before the lookup, so callers get the format string even when the method
            // returns false.
            arguments = CHROME_ARGS;
            path = GetChromePath();
            if (String.IsNullOrEmpty(path))
            {
                // Failure is traced, not thrown, and path is left empty because the registry
                // lookup never returns null.
                Diagnostic.TraceError(TraceCategory.WEB,
                                      String.Format("{0}: Could not obtain path to start Chrome",
                                                    "UniversalWebAdapter.GetChromePathArgs"));
            }
            else
            {
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Gets the path to Chrome from the registry.
        /// First it searches inside HKLM and then HKCU, meaning machine settings will take precedence
        /// over user settings.
        /// Returns null if Chrome is not installed/registered
        /// </summary>
        /// <returns></returns>
        public static string GetChromePath()
        {
            // First try machine specific registry
            var chromePath = GetChromePathFromRegistry(Registry.LocalMachine);
            // HKCU is read only when HKLM gives null or empty, so a machine-wide registration wins
            // when both exist.
            if (String.IsNullOrEmpty(chromePath))
            {
                // Next try user specific registry
                chromePath = GetChromePathFromRegistry(Registry.CurrentUser);
            }
            return chromePath;
        }

        /// <summary>
        /// Private method to get profile path by key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GetChromePathFromRegistry(RegistryKey key)
        {
            // Used only as the prefix of trace messages.
            const string sourceName = "ChromeHelper.GetChromePathFromRegistry";
            var location = String.Empty;

            // OpenSubKey gives null for a missing key, which the steps below treat as not found.
            RegistryKey prodLoc = key.OpenSubKey(CHROME_REGISTRY_PATH);
            try
            {
                // IntPtr.Size is 8 only in a 64-bit process. A 32-bit process already sees the
                // redirected view, so it skips the WOW path.
                if (prodLoc == null && IntPtr.Size == 8)
                {
                    // This must be windows 64 bit, and the check for 64 bit is greater than
                    // 32 bit.  Browser might have been installed as 32 bit (I've seen this on 
                    // 64 bit OS of Windows 7, so lets try another registry path.
                    // See http://msdn.microsoft.com/en-us/library/ms912829

                    Diagnostic.TraceVerbose(TraceCategory.WEB,
                                            String.Format(
                                                "{0}: Chrome product location not found at {1} for 64 bit runtime host.  Trying Wow6432Node",
                                                sourceName, Path.Combine(key.Name, CHROME_REGISTRY_PATH)));

                    // Replaces prodLoc. If this key is also missing, nothing is read and location
                    // stays empty.
                    prodLoc = key.OpenSubKey(CHROME_REGISTRY_PATH_WOW);

                    if (prodLoc == null)
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB,
                                                String.Format("{0}: Chrome product location not found at {1}",
                                                              sourceName, Path.Combine(key.Name, CHROME_REGISTRY_PATH_WOW)));
                    }
                }

                if (prodLoc != null)
                {
                    // GetValue(null) reads the unnamed (Default) value, and the as-cast turns a
                    // non-string value into null.
                    location = prodLoc.GetValue(null) as string;
                    if (!String.IsNullOrEmpty(location))
                    {
                        Diagnostic.TraceInfo(TraceCategory.WEB,
                                             String.Format("{0}: Chrome product location is '{1}'", sourceName,
                                                           location));
                    }
                    else
                    {
                        Diagnostic.TraceError(TraceCategory.WEB,
                                              String.Format(
                                                  "{0}: Chrome product location was found at {1}, but '(Default)' did not exist or did not contain a value",
                                                  sourceName, prodLoc.Name));
                    }
                }
            }
            finally
            {
                // Closes whichever key ended up open, even when tracing or reading throws.
                if (prodLoc != null)
                {
                    prodLoc.Close();
                }
            }

            // A null from the as-cast becomes empty, so this method never returns null.
            return location ?? string.Empty;
        }
        #endregion
    }
}
