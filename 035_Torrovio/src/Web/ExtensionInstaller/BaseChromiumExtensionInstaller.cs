/*
 * Installs, upgrades and removes a Chromium-browser extension by registering it under HKLM, and
 * registers the native messaging host the extension talks to. Subclasses supply BASE_KEY,
 * BROWSER_NAME and CLASS_NAME, and every registry path here is built from BASE_KEY; the extension
 * key path also depends on whether the process is 64-bit. PerformInstall calls UpgradeExtension
 * first, which either finds an existing extension key and upgrades it by uninstalling and
 * reinstalling, or falls back to a force-install update xml. Only when nothing is found does it
 * call InstallExtension, and only if the browser is present. Messaging host install writes the
 * manifest path into the 32-bit and 64-bit registry views before writing the manifest file, and
 * uninstall reverses this; ShowValues prints a diagnostic table and records results in
 * mTestResults.
 */
namespace Torrovio.Web.ExtensionInstaller
{
    using System;
    using System.IO;
    using Microsoft.Win32;
    using System.Linq;

    /// <summary>
    /// Base class for installing chromium (i.e. Chrome or Edge Browser) extensions.
    /// </summary>
    public abstract class BaseChromiumExtensionInstaller : BrowserExtensionInstaller
    {
        /// <summary>
        /// The registry value name holding the extension file path.
        /// </summary>
        protected const string EXTENSION_PATH_KEY = "Path";

        /// <summary>
        /// The registry value name holding the extension version.
        /// </summary>
        protected const string EXTENSION_VERSION_KEY = "Version";

        /// <summary>
        /// The registry location of common chromium extension keys.
        /// </summary>
        protected const string COMMON_REGKEY_LOCATION = @"Software\Torrovio\Extension";

        /// <summary>
        /// Constructor
        /// </summary>
        protected BaseChromiumExtensionInstaller(CommandLineHelper commandLineHelper) : base(commandLineHelper)
        {
        }

        /// <summary>
        /// The implementing ExtensionInstaller's classname
        /// </summary>
        protected virtual string CLASS_NAME { get; }

        /// <summary>
        /// This is the root Chromium key to which the Chrome or Edge path is appended 
        /// </summary>
        protected virtual string BASE_KEY { get; } 

        /// <summary>
        /// The name of the Chromium browser
        /// </summary>
        protected virtual string BROWSER_NAME { get; }
        
        /// <summary>
        /// The Chrome or Edge root registry key for the installed Chromium browser
        /// </summary>
        protected string CHROMIUM_ROOT_KEY
        {
            get
            {
                // Evaluated on every access, so it always reflects the BASE_KEY the subclass
                // returns; the result is relative to HKLM, e.g. a BASE_KEY of "X\Y" gives
                // "Software\X\Y".
                return @"Software\" + BASE_KEY;
            }
        }

        /// <summary>
        /// The Chrome or Edge root registry key where the installed extension is registered.
        /// </summary>
        protected string EXTENSION_ROOT_KEY
        {
            get
            {
                // The extension id subkey is appended to this path by
                // GetCurrentExtensionKeyString, giving one subkey per registered extension.
                return CHROMIUM_ROOT_KEY + @"\Extensions";
            }
        }

        /// <summary>
        /// On 64 bit processes this is the Chrome or Edge root registry key where the installed extensions are registered.
        /// On 32 bit processes this value is not used.
        /// </summary>
        protected string EXTENSION_ROOT_KEY_WOW6432NODE
        {
            get
            {
                // Built from BASE_KEY directly rather than from CHROMIUM_ROOT_KEY because the
                // Wow6432Node segment must sit between Software and BASE_KEY;
                // GetExtensionRootKeyString picks it only for a 64-bit process.
                return @"Software\Wow6432Node\" + BASE_KEY + @"\Extensions";
            }
        }

        /// <summary>
        /// The Chrome or Edge full path registry key for the *legacy* Messaging Host browser manifest file.
        /// </summary>
        protected string BrowserManifestFileKeyLegacy
        {
            get
            {
                // Only RemoveMessagingHostRegistryEntry reads this; it deletes this key next to
                // the current one so both registrations are cleared on uninstall.
                return @"Software\" + BASE_KEY + @"\NativeMessagingHosts\raltarix.translators.web.chrome.messaginghost";
            }
        }

        /// <summary>
        /// The Chrome or Edge registry key for the Messaging Host browser manifest file.
        /// </summary>
        protected override string BrowserManifestFileKey
        {
            get
            {
                // Created in both registry views by WriteMessagingHostRegistryEntry, whose default
                // value then holds FullManifestFileName; HandleInstalledExtension also checks for
                // it before installing the host for web store extensions.
                return @"Software\" + BASE_KEY + @"\NativeMessagingHosts\torrovio.web.chrome.messaginghost";
            }
        }

        /// <summary>
        /// The Chrome or Edge policies key for the Torrovio extension group policies
        /// </summary>
        protected override string BrowserPoliciesKey
        {
            get
            {
                // Keeps the trailing backslash; GetPoliciesKey opens or creates this path under
                // whichever root key it is given.
                return @"Software\Policies\" + BASE_KEY + @"\";
            }
        }

        /// <summary>
        /// The Chrome or Edge manifest key that identifies the extension that *is* allowed to access the native messaging host
        /// </summary>
        protected override string BrowserAllowedSection
        {
            get
            {
                return @"""allowed_origins"": [" + Environment.NewLine + @"      ""chrome-extension://" + mCommandLineHelper
                           .ExtensionId + @"/""" +
                       Environment.NewLine + @"    ]";
            }
        }

        /// <summary>
        /// The Chrome or Edge extension file extension
        /// </summary>
        protected override string FileExtensionName
        {
            // Returned without a leading dot.
            get { return @"crx"; }
        }

        /// <summary>
        /// The Chrome or Edge data section name
        /// </summary>
        protected override string ExtensionIdDataSectionName
        {
            // Matches the section name written by BrowserAllowedSection, so the id can be read
            // back from the same manifest text.
            get { return @"allowed_origins"; }
        }

        /// <summary>
        /// The Chrome or Edge regex to retrieve the extensionId from the manifest
        /// </summary>
        protected override string ExtensionIdRegex
        {
            get { return @"(?<=://)(.*)(?=/)"; }
        }

        protected override bool PerformUninstall()
        {
            // Removal is attempted only when the key for the current extension id exists; when it
            // is missing IsChromiumExtensionInstalled logs the passed message and this returns
            // false without trying the old id.
            if (IsChromiumExtensionInstalled(BROWSER_NAME + " extension is not installed"))
            {
                return UninstallExtension();
            }
        
            return false;
        }

        /// <summary>
        /// Returns true for the web store skip, for an upgrade that succeeded or found no newer
        /// version, or for a successful fresh install; it returns false when the upgrade failed, or
        /// when nothing was found and the browser is absent.
        /// </summary>
        protected override bool PerformInstall()
        {
            if (mCommandLineHelper.IsWebStoreExtension)
            {
                Console.WriteLine(@"Skip Extension Installation because Extension will be installed from the Chrome Web Store");
                return true;
            }
            
            // UpgradeExtension can itself uninstall and reinstall the extension and rewrite update
            // xml files before this method decides anything.
            ExtensionInstalledState state = UpgradeExtension();
            bool installSucceeded = (state == ExtensionInstalledState.Success || state == ExtensionInstalledState.NotNewVersion);

            // UpgradeExtension also returns NoExtensionFound when it removed the old extension but
            // the reinstall failed, so this branch retries the install in that case.
            if (state == ExtensionInstalledState.NoExtensionFound)
            {
                Console.WriteLine(@"Checking if {0} is installed...", BROWSER_NAME);
                // installSucceeded is still false here because the state was NoExtensionFound, so
                // a missing browser makes the method return false.
                if (IsBrowserInstalled())
                {
                    Console.WriteLine(@"{0} exists on the machine. Installing extension...", BROWSER_NAME);
                    installSucceeded = InstallExtension();
                }
                else
                {
                    Console.WriteLine(@"{0} is not installed on this computer. Skipping extension installation", BROWSER_NAME);
                }
            }

            return installSucceeded;
        }

        /// <summary>
        /// Sets up the MessagingHost to allow the extension to obtain the path to the native messaging host.
        /// </summary>
        protected override void PerformInstallMessagingHost()
        {
            Console.WriteLine(@"Installing MessagingHost for " + BROWSER_NAME + @"...");
            
            // write the registry key to indicate the path location to the browser manifest file
            bool is64BitBrowserHostKeyUpdated = false;
            // The 64-bit view is written only on 64-bit Windows, while the 32-bit view is always
            // written, so a 32-bit OS gets a single entry.
            if (Environment.Is64BitOperatingSystem)
            {
                is64BitBrowserHostKeyUpdated = WriteMessagingHostRegistryEntry(RegistryView.Registry64);
            }

            bool is32BitBrowserHostKeyUpdated = WriteMessagingHostRegistryEntry(RegistryView.Registry32);

            // The manifest file is written only if at least one registry entry succeeded; a write
            // failure is logged rather than thrown, and PerformPostMessagingHostInstall is then
            // skipped.
            if (is64BitBrowserHostKeyUpdated || is32BitBrowserHostKeyUpdated)
            {
                try
                {
                    // WriteAllLines creates the file or overwrites an existing one, and writes
                    // each element of BrowserManifestFileContents as its own line.
                    File.WriteAllLines(FullManifestFileName, BrowserManifestFileContents);
                    Console.WriteLine("Created file {0}", FullManifestFileName);
                    PerformPostMessagingHostInstall();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(@"Failed to write browser manifest file " + FullManifestFileName + @". Exception:" + ex.Message);
                }
            }

        }

        /// <summary>
        /// Removes the messaging host registry setting and deletes the manifest file.
        /// </summary>
        protected override void PerformUninstallMessagingHost()
        {
            Console.WriteLine(@"Uninstalling MessagingHost for " + BROWSER_NAME + @"...");

            // remove the native messaging host manifest file for the extension
            if (File.Exists(FullManifestFileName))
            {
                try
                {
                    Console.WriteLine(@"Deleting manifest file " + FullManifestFileName);
                    File.Delete(FullManifestFileName);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(@"Failed to delete browser manifest file " + FullManifestFileName + @". Exception: " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine(@"Warning: Manifest file " + FullManifestFileName + @" not found");
            }

            // Mirrors the install side: the 32-bit view is always cleaned, the 64-bit view only on
            // 64-bit Windows.
            RemoveMessagingHostRegistryEntry(RegistryView.Registry32);
            if (Environment.Is64BitOperatingSystem)
            {
                RemoveMessagingHostRegistryEntry(RegistryView.Registry64);
            }

            // Runs whether or not the file and registry deletions succeeded.
            PerformPostMessagingHostUninstall();
        }

        /// <summary>
        /// Gets the Chrome extension root key with the appropriate 32 or 64 bit key appended to it.
        /// </summary>
        protected string GetExtensionRootKeyString()
        {
            // The choice follows process bitness, not the OS: a 32-bit process on 64-bit Windows
            // has the plain path redirected under Wow6432Node, and a 64-bit process names
            // Wow6432Node explicitly, so both resolve to the same 32-bit registry location.
            if (!Is64BitProcess())
            {
                return EXTENSION_ROOT_KEY;
            }
        
            return EXTENSION_ROOT_KEY_WOW6432NODE;
        }

        /// <summary>
        /// Returns true only when the current-id key can be opened, which it opens read-only and
        /// always closes in the finally block; the message is logged as a prefix to the missing key
        /// path.
        /// </summary>
        protected bool IsChromiumExtensionInstalled(string message)
        {
            string registryExtensionRootKey = GetCurrentExtensionKeyString();
            RegistryKey extensionKey = null;
            try
            {
                extensionKey = Registry.LocalMachine.OpenSubKey(registryExtensionRootKey);
                if (extensionKey != null)
                {
                    return true;
                }

                Console.WriteLine(message + @" - extension root registry key not found: HKLM\" + registryExtensionRootKey);
                return false;
            }
            finally
            {
                extensionKey?.Close();
            }
        }

        protected bool UninstallExtension()
        {
            Console.WriteLine(@"Uninstalling extension...");

            // Both deletions always run, the current id with its warning and the old id without,
            // so either registration counts; the result is true if either key was deleted.
            bool uninstalledNew = RemoveExtensionRegistryKey(GetCurrentExtensionKeyString());
            bool uninstalledOld = RemoveExtensionRegistryKey(GetOldExtensionKeyString(), false);

            // if either one was removed - return true
            return uninstalledNew || uninstalledOld;
        }

        /// <summary>
        /// Returns Success, NotNewVersion, Fail or NoExtensionFound. With no registry key it defers
        /// to a force-install update xml; with a key it compares versions and reinstalls when
        /// needed. In both cases except an early return, the default policy update xml is then
        /// refreshed.
        /// </summary>
        protected ExtensionInstalledState UpgradeExtension()
        {
            ExtensionInstalledState result = ExtensionInstalledState.NoExtensionFound;
            // Prefers the key for the current extension id and falls back to the old id; the key
            // is read-only and must be closed by this method.
            RegistryKey extensionKey = GetCurrentOrOldExtensionKey();

            try
            {

                if (extensionKey == null)
                {
                    Console.WriteLine(@"Extension root registry key not found: HKLM\" + GetCurrentExtensionKeyString());

                    // check for enterprise policy key
                    bool updateXMLFileFound = false;
                    // FindUpdateXmlLocation reports through the ref flag; only when it is set does
                    // the method return the update xml result early, which skips the default
                    // update xml check below but still runs the finally block.
                    string updateXMLLocation = FindUpdateXmlLocation(ref updateXMLFileFound);

                    if (updateXMLFileFound)
                    {
                        return UpgradeUpdateXml(updateXMLLocation);
                    }
                    Console.WriteLine(@"Extension force install key not found.");
                }
                else
                {
                    // Read before the key is closed below, because the closed key can no longer be
                    // queried.
                    object oVersion = extensionKey.GetValue(EXTENSION_VERSION_KEY);
                    string extensionKeyString = extensionKey.ToString();
                    // [BUG 492873] Must close the extensionKey before performing the uninstall on versions above 24.X otherwise
                    //              our source won't be able to delete the extension keys.
                    extensionKey?.Close();
                    // A missing Version value fails the upgrade without changing anything in the
                    // registry.
                    if (oVersion == null)
                    {
                        Console.WriteLine("Error: Could not find extension version registry key HKLM\\" + extensionKeyString + "\\" + EXTENSION_VERSION_KEY + ". Aborting upgrade.");
                        result = ExtensionInstalledState.Fail;
                    }
                    else
                    {
                        result = ExtensionInstalledState.Success;
                        string installedVersion = oVersion.ToString();
                        string newVersion = GetExtensionVersion(true);
                        if (newVersion == null)
                        {
                            Console.WriteLine("Error: Unable to obtain extension version from manifest file. Aborting upgrade.");
                            result = ExtensionInstalledState.Fail;
                        }
                        else
                        {
                            // Takes the new version first and the installed version second; only
                            // when it returns true is the extension removed and reinstalled,
                            // otherwise the result is NotNewVersion and nothing is touched.
                            if (IsVersionUpdateNecessary(newVersion, installedVersion))
                            {
                                // Uninstall runs first so the install writes into a fresh key; if
                                // neither key could be deleted the result is Fail and no install
                                // is attempted.
                                if (!UninstallExtension())
                                {
                                    result = ExtensionInstalledState.Fail;
                                    Console.WriteLine("Error: Unable to uninstall existing extension. Upgrade unsuccessful.");
                                }
                                else
                                {
                                    if (!InstallExtension())
                                    {
                                        // NoExtensionFound rather than Fail, so PerformInstall
                                        // treats the extension as absent and retries the install
                                        // when the browser is present.
                                        result = ExtensionInstalledState.NoExtensionFound;
                                        Console.WriteLine("Error: Unable to install extension. Previous extension has been removed. Upgrade unsuccessful.");
                                    }
                                }
                            }
                            else
                            {
                                result = ExtensionInstalledState.NotNewVersion;
                            }
                        }
                    }
                }

                // check for default ADMX policy file update_xml and update if necessary
                string defaultUpdateXml = GetDefaultUpdateXml();
                // Runs after Success, NotNewVersion, Fail or a missing key alike; its own result
                // is ignored and never changes the value this method returns.
                if (!String.IsNullOrEmpty(defaultUpdateXml))
                {
                    Console.WriteLine("Default update xml found at '" + defaultUpdateXml + "'");
                    UpgradeUpdateXml(defaultUpdateXml);
                }

            }
            finally
            {
                extensionKey?.Close();
            }

            return result;
        }

        /// <summary>
        /// Needs a non-empty version and an existing extension file, then writes the Path and
        /// Version values under HKLM at GetCurrentExtensionKeyString. Every exception is caught and
        /// logged with the step being attempted, and the method returns false.
        /// </summary>
        protected bool InstallExtension()
        {
            string classAndMethod = CLASS_NAME + ".InstallExtension";
            string version = GetExtensionVersion(true);

            if (string.IsNullOrEmpty(version))
            {
                Console.WriteLine(@"Error: Unable to obtain extension version from manifest file. Aborting extension install.");
                return false;
            }

            string registryInformation = string.Empty;
            RegistryKey extensionKey = null;

            try
            {
                // Throwing routes to the catch block below, where registryInformation is still
                // empty, so the log shows the exception text without a step.
                if (!File.Exists(FullExtensionFileName))
                {
                    throw new FileNotFoundException(FullExtensionFileName + @" not found");
                }

                string extensionPath = FullExtensionFileName;
                string extensionIdKeyString = GetCurrentExtensionKeyString();

                // create extension ID key
                registryInformation = string.Format(@"Registry key HKLM\{0}", extensionIdKeyString);
                // CreateSubKey opens the key if it already exists, so existing Path and Version
                // values are overwritten rather than duplicated.
                extensionKey = Registry.LocalMachine.CreateSubKey(extensionIdKeyString);

                if (extensionKey != null)
                {
                    Console.WriteLine(@"Created {0}", registryInformation);

                    // create extension path key
                    registryInformation = string.Format(@"Registry value key {0} with value {1}", EXTENSION_PATH_KEY, extensionPath);
                    // Stored as the full file name; IsPathAndVersionFound later accepts a subkey
                    // only when this value ends with ExtensionSuffix.
                    extensionKey.SetValue(EXTENSION_PATH_KEY, extensionPath);
                    Console.WriteLine(@"Created {0}", registryInformation);

                    // create extension version key
                    registryInformation = string.Format(@"Registry value key {0} with value {1}", EXTENSION_VERSION_KEY, version);
                    extensionKey.SetValue(EXTENSION_VERSION_KEY, version);
                    Console.WriteLine(@"Created {0}", registryInformation);

                    return true;
                }

                else
                {
                    Console.WriteLine(@"Error: Unable to create {0}", registryInformation);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"{0}: {1} while attempting to {2}: {3}", classAndMethod, ex.GetType(), registryInformation, ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
            finally
            {
                extensionKey?.Close();
            }

            return false;
        }

        protected override void HandleInstalledExtension()
        {
            // For an extension installed outside the web store, the messaging host is installed
            // only when the upgrade succeeded or found no newer version; after Fail or
            // NoExtensionFound it is skipped.
            if (!mCommandLineHelper.IsWebStoreExtension)
            {
                ExtensionInstalledState state = UpgradeExtension();

                if (state == ExtensionInstalledState.Success || state == ExtensionInstalledState.NotNewVersion)
                {
                    PerformInstallMessagingHost();
                }

                return;
            }

            // Opened in the process's default registry view and disposed by the using block; for a
            // web store extension the host is installed only if this key already exists.
            using (var key = Registry.LocalMachine.OpenSubKey(BrowserManifestFileKey))
            {
                var isKeyFoundWarning = key == null;
                if (isKeyFoundWarning)
                {
                    Console.WriteLine(@"Warning: Extension key to the messaging host file HKEY_LOCAL_MACHINE\" +  BrowserManifestFileKey + @" was not found");
                    Console.WriteLine(@"Warning: Skipping MessagingHost Installation for WebStore Extension.");
                    return;
                }

                PerformInstallMessagingHost();
            }
        }

        /// <summary>
        /// rootKey defaults to HKLM. In create mode the key is created or opened writable;
        /// otherwise it is opened read-only and the result is null when it is absent. The caller
        /// owns and must close the returned key.
        /// </summary>
        protected override RegistryKey GetPoliciesKey(bool createOrWritableMode, RegistryKey rootKey = null)
        {
            string policiesKey = BrowserPoliciesKey;
            if(rootKey == null)
            {
                rootKey = Registry.LocalMachine;
            }

            if (createOrWritableMode)
            {
                // if the browser policies key does not exist - create it
                Console.WriteLine(@"Creating or opening registry key for " + BROWSER_NAME + @" at: HKLM\" + policiesKey);
                return rootKey.CreateSubKey(policiesKey);
            }

            // open the policies key for readonly access
            return rootKey.OpenSubKey(policiesKey);
        }

        /// <summary>
        /// Writes extension keys from registry to command line console or a subsection of registry for browser installer script to read and write to log file possibly showing DLP's and browser versions to support team
        /// </summary>
        /// <param name="manifestId"></param>
        protected override void ShowValues(string manifestId)
        {
            string methodName = CLASS_NAME + ".ShowValues";
            RegistryKey extensionsKey = null;
            RegistryKey forceInstallKey = null;
            // When manifestId equals this literal text, results are recorded under
            // NoNonWebstoreExtensions instead of ExtensionKey.
            bool isManifestIdNull = string.Equals(manifestId, "I do not know this value");
            try
            {
                string extensionRootKey = GetExtensionRootKeyString();
                extensionsKey = Registry.LocalMachine.OpenSubKey(extensionRootKey);
                // Read up front because it decides both whether a missing extensions key is logged
                // as an error and whether the force-install fallback below runs.
                string updateXmlPath = FindForceInstallKeyValue();

                // Records a failing result first; it is overwritten below only when a subkey with
                // a valid path and version is found.
                if (!isManifestIdNull)
                {
                    mTestResults.UpdateResult(TestResult.ExtensionKey, false);
                }
                else
                {
                    mTestResults.UpdateResult(TestResult.NoNonWebstoreExtensions, true);
                }


                if (extensionsKey == null)
                {
                    Console.WriteLine();
                    // The "Error:" prefix is added only when there is no force-install value
                    // either, since that case still has a fallback.
                    Console.WriteLine(methodName + @":" +
                                               (string.IsNullOrEmpty(updateXmlPath) ? @" Error:" : string.Empty) +
                                               @" Extensions registry key not found.");
                }
                else
                {
                    // Get a list of the installed extensions.
                    string[] extensionIdsArray = extensionsKey.GetSubKeyNames();
                    // Despite the name this is a flag: it is set after the first valid row so the
                    // header prints only once, and it decides the early return below.
                    bool isExtensionKeyRegisteredCount = false;
                    int iterationCount = 0;

                    // Iterate over the installed extensions to find specific status values
                    foreach (string extensionId in extensionIdsArray)
                    {
                        string path = null;
                        string version = null;

                        using (RegistryKey extensionsIdKey = extensionsKey.OpenSubKey(extensionId))
                        {
                            // Subkeys lacking a Path that ends in ExtensionSuffix or lacking a
                            // Version are skipped silently and do not advance iterationCount.
                            if (IsPathAndVersionFound(extensionsIdKey, out path, out version))
                            {
                                // set counter to remove internal check for a single extension registry key if more than one extension registry keys found
                                iterationCount++;

                                // populate result here.
                                string currentExtensionId = extensionId;
                                // update results by extension status results
                                CorrectLocation correctLocation = ValidateExpectedPath(path);
                                // Compared with ==, so the id must match the subkey name exactly,
                                // including case; the result fills the "Active" column.
                                bool extensionIdIsCorrect = manifestId == currentExtensionId;
                                if (!isManifestIdNull)
                                {
                                    mTestResults.UpdateResult(TestResult.ExtensionKey, true);
                                    // iterationCount is 1 for the first valid subkey, 2 for the
                                    // second, and so on, so each registered extension gets its own
                                    // result slot.
                                    mTestResults.UpdateExtensionResults(iterationCount, extensionIdIsCorrect, correctLocation == CorrectLocation.Yes);
                                }
                                else
                                {
                                    mTestResults.UpdateResult(TestResult.NoNonWebstoreExtensions, false);
                                }
                                // The DLP installer script on extensions tab shows this as blue highlighted
                                if (!isExtensionKeyRegisteredCount)
                                {
                                    LogExtensionStatusSection(extensionsKey.ToString(), @"{0,-35}{1,-8}{2,-10}{3,-20}{4,-15}");
                                }

                                Console.WriteLine(@"{0,-35}{1,-8}{2,-10}{3,-20}{4,-15}", currentExtensionId, extensionIdIsCorrect ? "Yes":"No", version, correctLocation, path);
                                isExtensionKeyRegisteredCount = true;
                            }
                        }
                    }

                    // Returns once at least one row was printed; when the extensions key exists
                    // but holds no valid subkey, control falls through to the force-install
                    // report.
                    if (isExtensionKeyRegisteredCount)
                    {
                        return;
                    }
                }

                // Notfound error handling.
                if (string.IsNullOrEmpty(updateXmlPath))
                {
                    Console.WriteLine();
                    // Reached only when no valid extension subkey was printed and no force-install
                    // value exists.
                    Console.WriteLine(methodName + ": Error: Found neither the extension at root key location 'HKEY_LOCAL_MACHINE\\" + extensionRootKey + "'  nor a force install group policy key");
                    return;
                }

                // The returned key is closed in the finally block.
                forceInstallKey = GetForceInstallKey();
                if (forceInstallKey == null)
                {
                    Console.WriteLine();
                    Console.WriteLine(methodName + ": Error: Failed retrieving extension install force list key registry");
                    return;
                }

                LogExtensionStatusSection(forceInstallKey.ToString(), @"{0,-35}{1,-8}{2,-10}{3,-20}{4,-15}");

                // The versions are compared as plain strings, so "1.2.0" and "1.2" count as
                // different and print "No".
                string installedVersion = GetExtensionVersionFromUpdateXml(updateXmlPath);
                string sourceVersion = GetExtensionVersion(false);

                // [BUG 483713] Web Store extensions do not properly roll up the lastUpdatedVersion,
                // so the extension key result is left set to 'true'
                mTestResults.UpdateResult(TestResult.ExtensionKey, true);
                // This is a web store installed extension result so we leave the second true set to 'true'
                mTestResults.UpdateExtensionResults(1, installedVersion == sourceVersion, true); 

                // NOTE: for web store extensions, we report that the location is good since that check is irrelevant
                Console.WriteLine(@"{0,-35}{1,-8}{2,-10}{3,-20}{4,-15}", mCommandLineHelper.ExtensionId, installedVersion == sourceVersion ? "Yes" : "No", installedVersion, true, updateXmlPath);

                return;
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so mTestResults keeps whatever was
                // recorded before it.
                Console.WriteLine(string.Format("{0}: {1} showing extension keys and their values {2}.", methodName, ex.GetType(), ex.Message));
                Console.WriteLine(ex.StackTrace);
                return;
            }
            finally
            {
                extensionsKey?.Close();
                forceInstallKey?.Close();
            }
        }

        // ---------------------------------------------------------------------------
        // The following functions are private
        // ---------------------------------------------------------------------------

        private bool Is64BitProcess()
        {
            // Check application runtime is running in 64 bit application pointer e.g. reports '8' if true
            return IntPtr.Size == 8;
        }

        /// <summary>
        /// Returns true only when the key was deleted.
        /// </summary>
        private bool RemoveExtensionRegistryKey(string registryExtensionRootKey, bool logWarning = true)
        {
            // remove the extensions registry key if it exists
            bool registryKeyFound = false;
            try
            {
                // DeleteSubKey removes a key only when it has no subkeys, and with true it throws
                // when the key is missing; any exception, including access denied, lands in the
                // catch and yields false.
                Registry.LocalMachine.DeleteSubKey(registryExtensionRootKey, true);
                registryKeyFound = true;

                Console.WriteLine(@"Deleted extension Registry key HKLM\{0}", registryExtensionRootKey);
            }
            catch
            {
                // The warning can be suppressed so UninstallExtension can probe the old id without
                // logging noise.
                if (logWarning)
                {
                    Console.WriteLine(@"Warning: Extension Registry key HKLM\{0} not found", registryExtensionRootKey);
                }
            }

            return registryKeyFound;
        }

        private bool IsPathAndVersionFound(RegistryKey extensionIdKey, out string extensionFileName, out string version)
        {
            // Both out values are set to null first so they are defined on every return path,
            // including a null key.
            extensionFileName = null;
            version = null;
            if (extensionIdKey == null)
            {
                return false;
            }

            extensionFileName = extensionIdKey.GetValue(EXTENSION_PATH_KEY)?.ToString();
            version = extensionIdKey.GetValue(EXTENSION_VERSION_KEY)?.ToString();

            // All three checks must pass; e.g. a Path value present with no Version value gives
            // false.
            return (extensionFileName != null && extensionFileName.EndsWith(ExtensionSuffix) && version != null);
        }

        /// <summary>
        /// Opens HKLM in the given view regardless of process bitness, creates
        /// BrowserManifestFileKey and sets its default value to FullManifestFileName.
        /// registryInformation is updated before each step so an exception names the failing step,
        /// and the result is true only when the value was set.
        /// </summary>
        private bool WriteMessagingHostRegistryEntry(RegistryView registryView)
        {
            string className = CLASS_NAME + ".WriteMessagingHostRegistryEntry";
            bool browserHostRegistryEntryOK = false;

            // Used only in log text.
            string bitValue = registryView == RegistryView.Registry64 ? "64 bit" : "32 bit";
            string registryInformation = string.Empty;
            RegistryKey browserHostKey = null;

            try
            {
                registryInformation = className + ": opening base key for (" + bitValue + ") native messaging host registry entry for browser " + BROWSER_NAME + ".";
                var browserBaseKey = RegistryKey.OpenBaseKey(
                        RegistryHive.LocalMachine,
                        registryView
                    );

                registryInformation = className + ": creating browser manifest key " + BrowserManifestFileKey +
                                      " for (" + bitValue + ") native messaging host entry.";
                browserHostKey = browserBaseKey.CreateSubKey(BrowserManifestFileKey);

                if (browserHostKey != null)
                {
                    registryInformation = @"Creating registry value (" + bitValue + ") with value " + FullManifestFileName;
                    // A null name sets the key's unnamed default value.
                    browserHostKey.SetValue(null, FullManifestFileName);
                    Console.WriteLine(@"Set value " + FullManifestFileName + @" to (" + bitValue + @") registry.");
                    browserHostRegistryEntryOK = true;
                }
                else
                {
                    Console.WriteLine(@"Error: Unable to create (" + bitValue + @") registry entry");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"Error: Exception while attempting to " + registryInformation + @": " + ex.Message);
            }
            finally
            {
                browserHostKey?.Close();
            }

            return browserHostRegistryEntryOK;
        }

        /// <summary>
        /// Deletes both the current and the legacy manifest keys in the given view and returns true
        /// if either was deleted. An exception in an earlier step skips the remaining ones, so the
        /// legacy key is left when the current key's deletion throws.
        /// </summary>
        private bool RemoveMessagingHostRegistryEntry(RegistryView registryView)
        {
            string className = CLASS_NAME + ".RemoveMessagingHostRegistryEntry";
            bool browserHostManifestRegistryKeyDeleteSuccessful = false;
            string registryInformation = string.Empty;

            string bitValue = registryView == RegistryView.Registry64 ? "64 bit" : "32 bit";

            RegistryKey browserHostKey = null;
            RegistryKey browserHostLegacyKey = null;
            try
            {
                registryInformation = className + ": opening base key for (" + bitValue + ") native messaging host registry entry for browser " + BROWSER_NAME + ".";
                var browserBaseKey = RegistryKey.OpenBaseKey(
                        RegistryHive.LocalMachine,
                        registryView
                    );
                registryInformation = className + ": opening sub key " + BrowserManifestFileKey + @" for " + bitValue + " native messaging for browser " + BROWSER_NAME;
                browserHostKey = browserBaseKey.OpenSubKey(BrowserManifestFileKey);

                if (browserHostKey != null)
                {
                    registryInformation = className + ": Deleting manifest registry key for " + bitValue + " " + BROWSER_NAME + @"...";
                    // The key is deleted through the base key while browserHostKey is still open
                    // read-only; that handle is closed in the finally block.
                    browserBaseKey.DeleteSubKey(BrowserManifestFileKey);
                    Console.WriteLine(className + ": Deleted manifest registry key for " + bitValue + " " + BROWSER_NAME + @"...");
                    browserHostManifestRegistryKeyDeleteSuccessful = true;
                }

                registryInformation = className + ": opening sub key " + BrowserManifestFileKey + @" for legacy " + bitValue + " native messaging for browser " + BROWSER_NAME;
                browserHostLegacyKey = browserBaseKey.OpenSubKey(BrowserManifestFileKeyLegacy);

                // Checked independently of the current key, so a legacy key alone is still
                // removed.
                if (browserHostLegacyKey != null)
                {
                    registryInformation = className + ": Deleting manifest registry key for legacy " + bitValue + " " + BROWSER_NAME + @"...";
                    browserBaseKey.DeleteSubKey(BrowserManifestFileKeyLegacy);
                    Console.WriteLine(className + ": Deleted manifest registry key for legacy " + bitValue + " " + BROWSER_NAME + @"...");
                    browserHostManifestRegistryKeyDeleteSuccessful = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"Error: Exception while attempting to " + registryInformation + @": " + ex.Message);
            }
            finally
            {
                browserHostLegacyKey?.Close();
                browserHostKey?.Close();
            }
            return browserHostManifestRegistryKeyDeleteSuccessful;
        }

        /// <summary>
        /// Function only contains console writeline statements for logging.
        /// </summary>
        /// <param name="registryKey"></param>
        /// <param name="formatString"></param>
        private void LogExtensionStatusSection(string registryKey, string formatString)
        {
            Console.WriteLine();
            Console.WriteLine(@"Extension:");
            Console.WriteLine(@"Extension Key:" + "\t" + registryKey);
            // The column titles reuse the registry value names, and the caller passes the same
            // format string used for the data rows so the columns line up.
            Console.WriteLine(formatString, "ID", "Active", EXTENSION_VERSION_KEY, "Correct Location", EXTENSION_PATH_KEY);
        }

        /// <summary>
        /// Compares the version read from the update xml with the installer's version; every path
        /// sets the result, so the initial NoExtensionFound is never returned.
        /// </summary>
        private ExtensionInstalledState UpgradeUpdateXml(string updateXmlPath)
        {
            string installedVersion = GetExtensionVersionFromUpdateXml(updateXmlPath, true);
            string newVersion = GetExtensionVersion(true);
            ExtensionInstalledState result = ExtensionInstalledState.NoExtensionFound;
        

            // A missing installed version is checked before the new one, so when both are missing
            // only this error is logged.
            if (installedVersion == null)
            {
                Console.WriteLine("Error: Unable to obtain installed extension version from update xml file. Aborting upgrade.");
                result = ExtensionInstalledState.Fail;
            }
            else if (newVersion == null)
            {
                Console.WriteLine("Error: Unable to obtain extension version from manifest file. Aborting upgrade.");
                result = ExtensionInstalledState.Fail;
            }
            else if (IsVersionUpdateNecessary(newVersion, installedVersion))
            {
                // The steps below run in order: the new xml is written first, the browser is shut
                // down, and only then are the legacy xml and extension preferences cleared.
                Console.WriteLine("Updating update.xml file found at '" + updateXmlPath + "'.");
                // overwrite the any existing update xml file with one from the installer
                UpdateUpdateXml(updateXmlPath);
                ShutdownBrowser();
                // Delete the legacy update.xml file
                ClearLegacyUpdateXml(updateXmlPath); 

                // Bug 483713: refresh extensions
                ClearAllLegacyExtensionPreferences();

                result = ExtensionInstalledState.Success;
            }
            else
            {
                result = ExtensionInstalledState.NotNewVersion;
            }

            return result;
        }

        private string GetCurrentExtensionKeyString()
        {
            // For example, a 32-bit process with BASE_KEY "A\B" and ExtensionId "xyz" gets
            // "Software\A\B\Extensions\xyz".
            return GetExtensionRootKeyString() + @"\" + mCommandLineHelper.ExtensionId;
        }

        private string GetOldExtensionKeyString()
        {
            // A fixed extension id literal, so uninstall and upgrade also find an extension
            // registered under it.
            return GetExtensionRootKeyString() + @"\iodegoagldeabbkcidchfdifcghijihb";
        }

        private RegistryKey GetCurrentOrOldExtensionKey()
        {
            // The caller owns the returned read-only key and must close it; the result is null
            // when neither key exists.
            RegistryKey extensionKey = Registry.LocalMachine.OpenSubKey(GetCurrentExtensionKeyString());
            if (extensionKey == null)
            {
                extensionKey = Registry.LocalMachine.OpenSubKey(GetOldExtensionKeyString());
            }

            return extensionKey;
        }
    }
}
