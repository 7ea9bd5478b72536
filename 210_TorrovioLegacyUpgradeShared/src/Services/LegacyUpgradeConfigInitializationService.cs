/*
 * At startup, makes sure the user's static configuration folder holds the legacy upgrade config
 * file. When the user copy is missing, it copies the default file shipped in the application
 * folder.
 */
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.IO;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    /// <summary>
    /// Registered only for the studio Windows app container.
    /// </summary>
    [Service(typeof(ILegacyUpgradeConfigInitializationService), ServiceType.Transient, supportedContainers: SupportedContainers.StudioWindowsApp)]
    public class LegacyUpgradeConfigInitializationService : ILegacyUpgradeConfigInitializationService, IStartupInitialization
    {
        private readonly IConfigurationLocationService mConfigurationLocationService;
        private readonly IFileService mFileService;
        private readonly ILogger mLogger;

        public LegacyUpgradeConfigInitializationService(IConfigurationLocationService configurationLocationService, IFileService fileService, ILogger logger)
        {
            mConfigurationLocationService = configurationLocationService;
            mFileService= fileService;
            mLogger = logger;
        }

        public void Initialize()
        {
            string userConfigDir = mConfigurationLocationService.GetUserLocation(ConfigurationLocation.Static);
            string upgradeConfigPath = Path.Combine(userConfigDir, "TorrovioLegacyUpgradeConfig.json");

            if (mFileService.FileExists(upgradeConfigPath)) // Don't overwrite existing config file.
            {
                return;
            }

            string defaultUpgradeConfigPath = Path.Combine(mConfigurationLocationService.GetApplicationLocation(), "TorrovioLegacyUpgradeConfig.json");

            // A missing default is only logged as a warning, so startup continues without a user
            // config file.
            if (!mFileService.FileExists(defaultUpgradeConfigPath))
            {
                mLogger.LogWarning<LegacyUpgradeConfigInitializationService>(Constants.UPGRADE_CATEGORY, $"Default legacy upgrade config file not found: '{defaultUpgradeConfigPath}'.");
                return;
            }

            // No existing config file. Copy the default file to usable location.
            bool copySucceeded = mFileService.CopyFile(sourcePath: defaultUpgradeConfigPath, destinationPath: upgradeConfigPath);

            // A failed copy is also only logged; the next start finds no user file and tries the
            // copy again.
            if (!copySucceeded)
            {
                mLogger.LogWarning<LegacyUpgradeConfigInitializationService>(Constants.UPGRADE_CATEGORY, $"Failed to copy default legacy upgrade config file from '{defaultUpgradeConfigPath}' to '{upgradeConfigPath}'.");
            }
        }
    }
}
