/*
 * Works out and caches the configuration folder paths for the whole process. Initialize must run
 * first: it keeps the DI provider and takes an ICommonConfigService from it. LoadSettings reads
 * the common config model and resolves a base path and a full configuration path from it. When
 * that yields no path, it falls back to two nested subfolders under the user's application-data
 * folder, creating them if needed. The property getters call LoadSettings on first access, and
 * both paths always end with a separator. All state is static and none of it is locked.
 */
namespace RaltaRix.Configuration;

using System;
using System.IO;
using System.Windows.Forms;
using Torrovio.RaltaRix.Configuration;
using RaltaRix.Diagnostics;
using Torrovio.Shared;

public static class ConfigurationFileSettings
{
    private const string CONFIGURATION_LOCATION = "ConfigurationLocation";
    private static string mConfigurationPath;
    private static string mConfigurationPathBase;
    /// <summary>
    /// Stays true unless a loaded model supplies a value.
    /// </summary>
    private static bool mDisplayConnectionError = true;
    private static IDIProvider mDIProvider;
    private static ICommonConfigService mCommonConfigService;
    /// <summary>
    /// Set once; later Initialize calls are ignored, even when they pass a different provider.
    /// </summary>
    private static bool mInitialized;

    public static void Initialize(IDIProvider diProvider)
    {
        if(diProvider == null)
        {
            throw new ArgumentNullException(nameof(diProvider));
        }

        if (mInitialized)
        {
            return;
        }

        mDIProvider = diProvider;
        mCommonConfigService = mDIProvider.TryGetInstance<ICommonConfigService>();
        mInitialized = true;
    }

    /// <summary>
    /// Each call resolves everything again. Any exception is published and then rethrown, so the
    /// caller still sees it.
    /// </summary>
    public static void LoadSettings()
    {
        VerifyInitialized();
        try
        {
            var model = mCommonConfigService.GetCommonConfigModel();
            if (model?.ConfigurationLocation != null)
            {
                // The base path is resolved without the provider and the full path with it, both
                // from the same ConfigurationLocation value.
                mConfigurationPathBase = ConfigurationSettingsHelper.ResolveFolderLocation(CONFIGURATION_LOCATION, String.Empty, model.ConfigurationLocation);
                mConfigurationPath = ConfigurationSettingsHelper.ResolveFolderLocation(mDIProvider, CONFIGURATION_LOCATION, String.Empty, model.ConfigurationLocation);
                // Updated only when the model has a location; otherwise the previous or default
                // value is kept.
                mDisplayConnectionError = model.DisplayConnectionError;
            }
            else
            {
                Diagnostic.TraceWarning(TraceCategory.CONFIGURATION, "CommonConfig.xml is not found.");
            }

            // Also reached when a location was configured but resolved to an empty string.
            if (String.IsNullOrEmpty(mConfigurationPath))
            {
                // default the configuration folder to the %application data% folder / Dalrera / R25
                mConfigurationPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // Only the application-data folder must already exist; the subfolders below it are
                // created when missing.
                if (!Directory.Exists(mConfigurationPath))
                {
                    // The dialog appears only in interactive sessions, but the exception is thrown
                    // either way.
                    if (EnvironmentProperties.UserInteractive)
                    {
                        MessageBox.Show(String.Format(Properties.Resources.Dialog_FormattedMessage_ProductConfigurationParentDirectoryNotExists, EnvironmentProperties.ProductName) + string.Format(Properties.Resources.Dialog_FormattedMessage_ConfigLocationError, mConfigurationPath), RaltaRix.Properties.Resources.Dialog_Caption_ProductConfigurationError, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    }
                    Diagnostic.TraceVerbose(TraceCategory.MANIFEST, $"Invalid ConfigurationLocation because " + string.Format(RaltaRix.Properties.Resources.Dialog_FormattedMessage_ProductConfigurationParentDirectoryNotExists, mConfigurationPath));
                    throw new ApplicationException($"Invalid ConfigurationLocation because " + string.Format(RaltaRix.Properties.Resources.Dialog_FormattedMessage_ProductConfigurationParentDirectoryNotExists, mConfigurationPath));
                }
                mConfigurationPathBase = Path.Combine(mConfigurationPath, "Dalrera");
                mConfigurationPath = Path.Combine(mConfigurationPathBase, "R25");
                Diagnostic.TraceWarning(TraceCategory.CONFIGURATION, $"Using default configuration location '{mConfigurationPath}'.");
                if (!Directory.Exists(mConfigurationPath))
                {
                    // CreateDirectory also creates the intermediate base folder, so one call
                    // builds both levels.
                    Directory.CreateDirectory(mConfigurationPath);
                }
            }

            // The trailing separator lets callers append file names directly.
            mConfigurationPathBase = PathEx.AddPathSlash(mConfigurationPathBase);
            mConfigurationPath = PathEx.AddPathSlash(mConfigurationPath);

            // Warn if logging to network drive as this can cause perf degradation etc.
            NetworkDriveCheck(mConfigurationPath);
            // Set only after every step succeeds. A failed load leaves it false, so the next
            // property read tries again.
            SettingsAreLoaded = true;
        }
        catch (Exception ex)
        {
            Diagnostic.PublishException(ex);
            throw;
        }
    }

    /// <summary>
    /// Only warns and never stops loading. A path starting with "/" or "\", such as
    /// "\\server\share\", counts as network. Otherwise the drive type of the path root decides. Any
    /// error, such as an unrecognised root, is logged at info level and swallowed.
    /// </summary>
    private static void NetworkDriveCheck(string logFolder)
    {
        try
        {
            var message = $"Logging to a network location [{logFolder}] can cause performance degradation. Consider switching to a local folder.";
            // UNC paths are network locations
            if (logFolder.StartsWith("/") || logFolder.StartsWith("\\"))
            {
                Diagnostic.TraceWarning(TraceCategory.CONFIGURATION, message);
                return;
            }

            var pathRoot = System.IO.Path.GetPathRoot(logFolder);
            var pathDrv = new DriveInfo(pathRoot);
            if (pathDrv.DriveType == DriveType.Network)
            {
                Diagnostic.TraceWarning(TraceCategory.CONFIGURATION, message);
            }
        }
        catch (Exception ex)
        {
            Diagnostic.TraceInfo(TraceCategory.CONFIGURATION, $"Unable to determine if Torrovio Robotics is logging to a network or local folder: {ex.Message}");
        }
    }

    /// <summary>
    /// Throws when Initialize has not run, before any use of the config service.
    /// </summary>
    private static void VerifyInitialized()
    {
        if (mInitialized)
        {
            return;
        }

        if (mCommonConfigService == null)
        {
            throw new ApplicationException("ConfigurationFileSettings has not been initialized ICommonConfigService");
        }
    }

    public static bool SettingsAreLoaded { get; private set; }

    /// <summary>
    /// These getters can throw on first access, because they call LoadSettings.
    /// </summary>
    public static string ConfigurationPath
    {
        get
        {
            if (!SettingsAreLoaded)
            {
                LoadSettings();
            }
            return mConfigurationPath;
        }
    }

    public static string ConfigurationPathBase
    {
        get
        {
            if (!SettingsAreLoaded)
            {
                LoadSettings();
            }
            return mConfigurationPathBase;
        }
    }

    public static bool DisplayConnectionError
    {
        get
        {
            if (!SettingsAreLoaded)
            {
                LoadSettings();
            }
            return mDisplayConnectionError;
        }
    }
    
    public static string FlashAllowedDomains
    {
        get
        {
            // Always an empty string, regardless of loaded settings.
            return String.Empty;
        }
    }
}
