using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using RaltaRix.Adapters.Web.Universal.Service;

namespace Torrovio.Web.ExtensionInstaller
{
    /// <summary>
    /// The outcome of installing or upgrading the browser extension.
    /// </summary>
    public enum ExtensionInstalledState
    {
        Success, NotNewVersion, NoExtensionFound, Fail
    }

    /// <summary>
    /// Whether a registered extension file is the one this installer ships.
    /// </summary>
    public enum CorrectLocation
    {
        Yes, No, FileMissing
    }

    /// <summary>
    /// Base of the browsers' extension installers (written from what BaseChromiumExtensionInstaller and
    /// WebExtensionInstallerMain use): installs, upgrades or removes the extension and its messaging host for the
    /// browser the command line names, and shows their status. The extension (its file and manifest.json), the
    /// messaging host (Torrovio.Web.MessagingHost.exe) and the installer stand in one folder.
    /// </summary>
    public abstract class BrowserExtensionInstaller
    {
        protected const string MESSAGING_HOST_NAME = "torrovio.web.chrome.messaginghost";
        protected const string MESSAGING_HOST_EXE_NAME = "Torrovio.Web.MessagingHost.exe";
        private const string EXTENSION_FILE_NAME = "TorrovioBrowserExtension";
        private const string EXTENSION_MANIFEST_FILE_NAME = "manifest.json";
        private const string UPDATE_XML_FILE_NAME = "update.xml";
        private const string FORCE_INSTALL_LIST_KEY = "ExtensionInstallForcelist";

        protected readonly CommandLineHelper mCommandLineHelper;
        protected readonly TestResultsHelper mTestResults = new TestResultsHelper();

        protected BrowserExtensionInstaller(CommandLineHelper commandLineHelper)
        {
            mCommandLineHelper = commandLineHelper;
        }

        /// <summary>
        /// The installer of the browser the command line names; null when it names none.
        /// </summary>
        public static BrowserExtensionInstaller GetBrowserExtensionInstaller(CommandLineHelper commandLineHelper)
        {
            switch (commandLineHelper.Browser)
            {
                case CommandLineHelper.SupportedBrowserType.Chrome:
                    return new ChromeExtensionInstaller(commandLineHelper);
                case CommandLineHelper.SupportedBrowserType.Edge:
                    return new EdgeExtensionInstaller(commandLineHelper);
                default:
                    return null;
            }
        }

        protected abstract BrowserType BrowserType { get; }
        protected abstract string BrowserProcessName { get; }
        protected abstract bool IsBrowserRunning { get; }
        protected abstract string BrowserManifestFileKey { get; }
        protected abstract string BrowserPoliciesKey { get; }
        protected abstract string BrowserAllowedSection { get; }
        protected abstract string FileExtensionName { get; }
        protected abstract string ExtensionIdDataSectionName { get; }
        protected abstract string ExtensionIdRegex { get; }
        protected abstract bool IsBrowserInstalled();
        protected abstract void ShowExtendedValues();
        protected abstract bool PerformInstall();
        protected abstract bool PerformUninstall();
        protected abstract void PerformInstallMessagingHost();
        protected abstract void PerformUninstallMessagingHost();
        protected abstract void HandleInstalledExtension();
        protected abstract RegistryKey GetPoliciesKey(bool createOrWritableMode, RegistryKey rootKey = null);
        protected abstract void ShowValues(string manifestId);

        protected virtual void PerformPostMessagingHostInstall()
        {
        }

        protected virtual void PerformPostMessagingHostUninstall()
        {
        }

        /// <summary>
        /// The folder of the installer, the extension and the messaging host.
        /// </summary>
        protected string InstallDirectory
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        protected string ExtensionSuffix
        {
            get { return "." + FileExtensionName; }
        }

        protected string FullExtensionFileName
        {
            get { return Path.Combine(InstallDirectory, EXTENSION_FILE_NAME + ExtensionSuffix); }
        }

        /// <summary>
        /// The messaging host's manifest file, one a browser, that the browser manifest key points to.
        /// </summary>
        protected string FullManifestFileName
        {
            get { return Path.Combine(InstallDirectory, "torrovio.web." + BrowserType.ToString().ToLower() + ".messaginghost.json"); }
        }

        protected string[] BrowserManifestFileContents
        {
            get
            {
                return new[]
                {
                    "{",
                    "  \"name\": \"" + MESSAGING_HOST_NAME + "\",",
                    "  \"description\": \"Torrovio browser extension messaging host\",",
                    "  \"path\": " + new JValue(Path.Combine(InstallDirectory, MESSAGING_HOST_EXE_NAME)).ToString(Newtonsoft.Json.Formatting.None) + ",",
                    "  \"type\": \"stdio\",",
                    "  " + BrowserAllowedSection,
                    "}"
                };
            }
        }

        /// <summary>
        /// Installs (-i), uninstalls (-u) or, with neither, upgrades the installed extension, once the browser is closed.
        /// </summary>
        public void Run()
        {
            if (IsBrowserRunning)
            {
                if (mCommandLineHelper.QuietAbort)
                {
                    Console.WriteLine(BrowserType + " is running. Aborting.");
                    return;
                }
                if (!mCommandLineHelper.QuietMode)
                {
                    Console.WriteLine("Please close " + BrowserType + " and press ENTER to continue");
                    Console.ReadLine();
                }
            }

            if (mCommandLineHelper.PerformUninstall)
            {
                if (!mCommandLineHelper.MessagingHostOnly)
                {
                    PerformUninstall();
                }
                PerformUninstallMessagingHost();
            }
            else if (mCommandLineHelper.PerformInstall)
            {
                if (mCommandLineHelper.MessagingHostOnly || PerformInstall())
                {
                    PerformInstallMessagingHost();
                }
            }
            else
            {
                HandleInstalledExtension();
            }
        }

        /// <summary>
        /// Shows the browser, the messaging host's registry keys and manifest, the extension's keys and the test results.
        /// </summary>
        public void ShowStatus()
        {
            Console.WriteLine("Browser:\t" + BrowserType);
            bool installed = IsBrowserInstalled();
            Console.WriteLine("Installed:\t" + installed);
            mTestResults.UpdateResult(TestResult.BrowserVersionSupported, installed);

            Console.WriteLine();
            Console.WriteLine("Messaging Host:");
            string manifestFile64 = ReadManifestKey(RegistryView.Registry64);
            string manifestFile32 = ReadManifestKey(RegistryView.Registry32);
            string manifestFile = manifestFile64 ?? manifestFile32;
            mTestResults.UpdateResult(TestResult.MessagingHostRegistryKey, manifestFile != null);
            mTestResults.DisplayDisclaimer = Environment.Is64BitOperatingSystem && (manifestFile64 == null) != (manifestFile32 == null);

            string manifestId = null;
            string messagingHostPath = null;
            if (manifestFile != null && File.Exists(manifestFile))
            {
                try
                {
                    JObject manifest = JObject.Parse(File.ReadAllText(manifestFile));
                    messagingHostPath = (string)manifest["path"];
                    string origin = manifest[ExtensionIdDataSectionName]?.FirstOrDefault()?.ToString();
                    manifestId = origin == null ? null : Regex.Match(origin, ExtensionIdRegex).Value;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error: Unable to read manifest file " + manifestFile + ": " + ex.Message);
                }
            }
            Console.WriteLine("Manifest File:\t" + (manifestFile ?? "not found"));
            Console.WriteLine("Extension Id:\t" + (manifestId ?? "not found"));
            Console.WriteLine("Messaging Host:\t" + (messagingHostPath ?? "not found"));
            mTestResults.UpdateResult(TestResult.MessagingHostManifestFile, !string.IsNullOrEmpty(manifestId));
            mTestResults.UpdateResult(TestResult.MessagingHost, messagingHostPath != null && File.Exists(messagingHostPath));

            ShowValues(manifestId ?? mCommandLineHelper.ExtensionId);
            ShowExtendedValues();

            Console.WriteLine();
            mTestResults.ShowTestResults();
        }

        private string ReadManifestKey(RegistryView registryView)
        {
            string bitValue = registryView == RegistryView.Registry64 ? "64 bit" : "32 bit";
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                using (RegistryKey key = baseKey.OpenSubKey(BrowserManifestFileKey))
                {
                    string value = key?.GetValue(null)?.ToString();
                    Console.WriteLine("(" + bitValue + ") HKLM\\" + BrowserManifestFileKey + ":\t" + (value ?? "not found"));
                    return value;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("(" + bitValue + ") HKLM\\" + BrowserManifestFileKey + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The version of the extension this installer ships, from its manifest.json; null when it cannot be read.
        /// </summary>
        protected string GetExtensionVersion(bool logErrors)
        {
            string manifestFile = Path.Combine(InstallDirectory, EXTENSION_MANIFEST_FILE_NAME);
            try
            {
                return (string)JObject.Parse(File.ReadAllText(manifestFile))["version"];
            }
            catch (Exception ex)
            {
                if (logErrors)
                {
                    Console.WriteLine("Error: " + ex.GetType().Name + " reading extension manifest " + manifestFile + ": " + ex.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// Whether the shipped version is newer than the installed one (different, where either is no version number).
        /// </summary>
        protected bool IsVersionUpdateNecessary(string newVersion, string installedVersion)
        {
            if (Version.TryParse(newVersion, out Version newV) && Version.TryParse(installedVersion, out Version installedV))
            {
                return newV > installedV;
            }
            return !string.Equals(newVersion, installedVersion, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The browser policies' force install list key; null when there is none.
        /// </summary>
        protected RegistryKey GetForceInstallKey()
        {
            using (RegistryKey policiesKey = GetPoliciesKey(false))
            {
                return policiesKey?.OpenSubKey(FORCE_INSTALL_LIST_KEY);
            }
        }

        /// <summary>
        /// The update xml the force install list names for this extension ("id;update url"); null when it names none.
        /// </summary>
        protected string FindForceInstallKeyValue()
        {
            using (RegistryKey forceInstallKey = GetForceInstallKey())
            {
                if (forceInstallKey == null)
                {
                    return null;
                }
                foreach (string name in forceInstallKey.GetValueNames())
                {
                    string[] parts = (forceInstallKey.GetValue(name)?.ToString() ?? string.Empty).Split(new[] { ';' }, 2);
                    if (parts.Length == 2 && parts[0] == mCommandLineHelper.ExtensionId)
                    {
                        Uri uri;
                        return Uri.TryCreate(parts[1], UriKind.Absolute, out uri) && uri.IsFile ? uri.LocalPath : parts[1];
                    }
                }
                return null;
            }
        }

        protected string FindUpdateXmlLocation(ref bool updateXmlFileFound)
        {
            string updateXmlPath = FindForceInstallKeyValue();
            updateXmlFileFound = !string.IsNullOrEmpty(updateXmlPath) && File.Exists(updateXmlPath);
            return updateXmlPath;
        }

        /// <summary>
        /// The update xml the default (ADMX) policy places in the common application data; null when it is not there.
        /// </summary>
        protected string GetDefaultUpdateXml()
        {
            string defaultUpdateXml = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Torrovio", "Extension", BrowserType.ToString(), UPDATE_XML_FILE_NAME);
            return File.Exists(defaultUpdateXml) ? defaultUpdateXml : null;
        }

        /// <summary>
        /// The version of the extension an update xml (gupdate/app/updatecheck) offers; null when it cannot be read.
        /// </summary>
        protected string GetExtensionVersionFromUpdateXml(string updateXmlPath, bool logErrors = false)
        {
            try
            {
                XElement updateCheck = XDocument.Load(updateXmlPath).Descendants().FirstOrDefault(e => e.Name.LocalName == "updatecheck");
                return updateCheck?.Attribute("version")?.Value;
            }
            catch (Exception ex)
            {
                if (logErrors)
                {
                    Console.WriteLine("Error: " + ex.GetType().Name + " reading update xml " + updateXmlPath + ": " + ex.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// Overwrites the update xml with the installer's.
        /// </summary>
        protected void UpdateUpdateXml(string updateXmlPath)
        {
            File.Copy(Path.Combine(InstallDirectory, UPDATE_XML_FILE_NAME), updateXmlPath, true);
        }

        /// <summary>
        /// Deletes the update xml files of the legacy extensions standing beside the update xml.
        /// </summary>
        protected void ClearLegacyUpdateXml(string updateXmlPath)
        {
            string directory = Path.GetDirectoryName(updateXmlPath);
            foreach (string legacyId in new[] { CommandLineHelper.LEGACY_191_PRIVATE_EXTENSION_ID, CommandLineHelper.LEGACY_PBE_SELF_HOSTED_EXTENSION_ID })
            {
                foreach (string file in Directory.GetFiles(directory, "*.xml").Where(f => !string.Equals(f, updateXmlPath, StringComparison.OrdinalIgnoreCase)))
                {
                    if (File.ReadAllText(file).Contains(legacyId))
                    {
                        Console.WriteLine("Deleting legacy update xml " + file);
                        File.Delete(file);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the legacy extensions from the browser profiles' preferences, so the browser takes the extension in again.
        /// </summary>
        protected void ClearAllLegacyExtensionPreferences()
        {
            string userDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                BrowserType == BrowserType.Edge ? @"Microsoft\Edge" : @"Google\Chrome", "User Data");
            if (!Directory.Exists(userDataDir))
            {
                return;
            }
            foreach (string preferenceFile in Directory.GetFiles(userDataDir, "Preferences", SearchOption.AllDirectories))
            {
                try
                {
                    JObject preferences = JObject.Parse(File.ReadAllText(preferenceFile));
                    var settings = preferences["extensions"]?["settings"] as JObject;
                    if (settings != null && (settings.Remove(CommandLineHelper.LEGACY_191_PRIVATE_EXTENSION_ID) | settings.Remove(CommandLineHelper.LEGACY_PBE_SELF_HOSTED_EXTENSION_ID)))
                    {
                        File.WriteAllText(preferenceFile, preferences.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Skipping preference file " + preferenceFile + ": " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Closes the browser's processes, so it takes the new extension in on its next start.
        /// </summary>
        protected void ShutdownBrowser()
        {
            foreach (Process process in Process.GetProcessesByName(BrowserProcessName))
            {
                try
                {
                    process.CloseMainWindow();
                    if (!process.WaitForExit(5000))
                    {
                        process.Kill();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Unable to close " + BrowserProcessName + " (" + process.Id + "): " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Whether a registered extension file is the one in the installer's folder.
        /// </summary>
        protected CorrectLocation ValidateExpectedPath(string path)
        {
            if (!File.Exists(path))
            {
                return CorrectLocation.FileMissing;
            }
            return string.Equals(Path.GetFullPath(path), FullExtensionFileName, StringComparison.OrdinalIgnoreCase) ? CorrectLocation.Yes : CorrectLocation.No;
        }
    }
}
