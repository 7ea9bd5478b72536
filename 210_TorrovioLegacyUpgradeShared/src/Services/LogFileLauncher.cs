/*
 * Opens the legacy upgrade log file from the Logs folder under the user's base static
 * configuration location. If the file does not exist, it shows a message with the expected path
 * instead.
 */
using System.IO;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.LegacyUpgrade.Shared.Services;

[Service(typeof(ILogFileLauncher), ServiceType.Singleton, supportedContainers: SupportedContainers.StudioWindowsApp)]
public class LogFileLauncher : ILogFileLauncher
{
    private readonly IFileService mFileService;
    private readonly IProcessService mProcessService;
    private readonly IConfigurationLocationService mConfigurationLocationService;
    private readonly IMessageService mMessageService;

    public LogFileLauncher(IFileService fileService, IProcessService processService, IConfigurationLocationService configurationLocationService, IMessageService messageService)
    {
        mFileService = fileService;
        mProcessService = processService;
        mConfigurationLocationService = configurationLocationService;
        mMessageService = messageService;
    }

    public void ShowLog()
    {
        // Uses GetBaseUserLocation, a different call from the GetUserLocation that
        // LegacyUpgradeConfigInitializationService uses for its config file.
        string userDir = mConfigurationLocationService.GetBaseUserLocation(ConfigurationLocation.Static);
        string logDir = Path.Combine(userDir, "Logs");
        string logFile = Path.Combine(logDir, "TorrovioLegacyUpgrade.log");

        if (mFileService.FileExists(logFile))
        {
            // The log file path itself is passed as the process to start.
            mProcessService.StartProcess(logFile);
        }
        else
        {
            mMessageService.ShowMessage("Log file not found: '" + logFile + "'");
        }
    }
}
