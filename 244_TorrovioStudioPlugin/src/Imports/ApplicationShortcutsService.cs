/*
 * Opens folders, files and web addresses that the user picks from a fixed set of application
 * shortcuts. OpenShortcut maps each shortcut value to a path: folders come from the known-folder
 * service, log and config files come from the logger or the configuration services, and web
 * targets are a constant URL or the Robot Manager server's base URL from common configuration.
 * Folders are then opened in the file explorer, and everything else goes to the process service as
 * a program plus arguments. IsShortcutAvailable lets callers hide the one shortcut that depends on
 * server configuration, and it caches that lookup in a field.
 */
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared.Utils;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Torrovio.Studio.Plugin.Imports
{
    /// <summary>
    /// Provides access to open link shortcuts within the application.
    /// </summary>
    [Service(typeof(IApplicationShortcutsService), ServiceType.Studio, SupportedContainers.All)]
    public class ApplicationShortcutsService : IApplicationShortcutsService
    {
        // Constants
        private const string TORROVIO_ROBOT_RUNTIME_LOG_FILENAME = "TorrovioRobotRuntime.log";
        /// <summary>
        /// These file names are joined onto a folder chosen per shortcut in OpenShortcut; the
        /// runtime log name is looked up in the folder of the Studio's own log file, not in a known
        /// folder.
        /// </summary>
        private const string TORROVIO_RUNTIME_CONFIG_FILENAME = "TorrovioRuntimeConfig.xml";
        private const string TORROVIO_STUDIO_CONFIG_FILENAME = "TorrovioStudioConfig.json";
        private const string COMMON_CONFIG_FILENAME = "CommonConfig.xml";
        private const string CREDENTIAL_MANAGER_CONFIG_FILENAME = "CredentialManagerConfig.xml";
        /// <summary>
        /// Program started for every file shortcut; the file's full path goes in as its argument,
        /// so the file is never started directly.
        /// </summary>
        private const string DEFAULT_APP = "notepad.exe";
        private const string TORROVIO_MARKETPLACE_URL = "https://marketplace.example/marketplace";

        private readonly ILogger mLogger;
        private readonly IProcessService mProcessService;
        private readonly IKnownFolderService mKnownFolderService;
        private readonly ICommonConfigService mCommonConfigService;
        private readonly IConfigurationService mConfigurationService;
        /// <summary>
        /// Server model cached by IsShortcutAvailable. Only a non-null result stays cached, because
        /// `??` queries again while the field is null. OpenShortcut never reads this field and
        /// always asks the config service afresh.
        /// </summary>
        private ServerModel mRobotManagerServerModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationShortcutsService"/> class.
        /// </summary>        
        public ApplicationShortcutsService(ILogger logger, IProcessService processService, IKnownFolderService knownFolderService, ICommonConfigService commonConfigService, IConfigurationService configurationService)
        {
            mLogger = logger;
            mProcessService = processService;
            mKnownFolderService = knownFolderService;
            mCommonConfigService = commonConfigService;
            mConfigurationService = configurationService;
        }

        /// <summary>
        /// Opens the specified application shortcut.
        /// </summary>
        /// <param name="shortcut">Application packaging shortcut.</param>
        public void OpenShortcut(ApplicationShortcut shortcut)
        {
            // Only the three folder cases set this flag. It decides at the end whether the path
            // goes to OpenInFileExplorer or to StartProcess.
            var isFolder = false;
            string filePath, arguments;
            switch (shortcut)
            {
                case ApplicationShortcut.AppData:
                    filePath = mKnownFolderService.AppDataFolder;
                    arguments = string.Empty;
                    isFolder = true;
                    break;
                case ApplicationShortcut.ProgramData:
                    filePath = mKnownFolderService.ProgramDataFolder;
                    arguments = string.Empty;
                    isFolder = true;
                    break;
                case ApplicationShortcut.LogsFolder:                    
                    filePath = mKnownFolderService.LogFolder;
                    arguments = string.Empty;
                    isFolder = true;
                    break;
                case ApplicationShortcut.RobotManagerLogFile:
                    filePath = DEFAULT_APP;
                    // The runtime log sits beside the Studio log. For example, a LogFileName of
                    // Logs\Studio.log gives Logs\TorrovioRobotRuntime.log.
                    arguments = Path.Combine(Path.GetDirectoryName(mLogger.LogFileName), TORROVIO_ROBOT_RUNTIME_LOG_FILENAME);
                    break;
                case ApplicationShortcut.StudioLogFile:
                    filePath = DEFAULT_APP;
                    arguments = mLogger.LogFileName;
                    break;
                case ApplicationShortcut.RuntimeConfigFile:
                    filePath = DEFAULT_APP;
                    // The runtime config is read from the base user path, while the Studio config
                    // in the next case uses the user path; the two can be different folders.
                    arguments = Path.Combine(mConfigurationService.GetBaseUserPath(), TORROVIO_RUNTIME_CONFIG_FILENAME);                    
                    break;
                case ApplicationShortcut.StudioConfigFile:
                    arguments = Path.Combine(mConfigurationService.GetUserPath(), TORROVIO_STUDIO_CONFIG_FILENAME);
                    filePath = DEFAULT_APP;
                    break;
                case ApplicationShortcut.CommonConfigFile:
                    arguments = Path.Combine(mKnownFolderService.ProgramDataFolder, COMMON_CONFIG_FILENAME);
                    filePath = DEFAULT_APP;
                    break;
                case ApplicationShortcut.CredentialConfigFile:
                    arguments = Path.Combine(mKnownFolderService.ProgramDataFolder, CREDENTIAL_MANAGER_CONFIG_FILENAME);
                    filePath = DEFAULT_APP;
                    break;
                case ApplicationShortcut.Marketplace:
                    // The URL itself is the process target, with empty arguments.
                    filePath = TORROVIO_MARKETPLACE_URL;
                    arguments = string.Empty;
                    break;
                case ApplicationShortcut.RobotSDKWindowsBrowser:
                    // The model is queried here each time and is not taken from the
                    // mRobotManagerServerModel cache.
                    var robotServerModel = mCommonConfigService.GetServerModel(ServerType.RobotManager);
                    filePath = robotServerModel?.BaseUrl;
                    arguments = string.Empty;
                    // With no Robot Manager model, or an empty BaseUrl, the method returns without
                    // starting anything and without an error.
                    if (string.IsNullOrEmpty(filePath)) return;
                    break;
                default:
                    // Any shortcut value without a case lands here, so adding an enum member
                    // without adding a case makes this method throw.
                    throw new ArgumentException($"Unsupported shortcut type: {shortcut}");
            }

            if (isFolder)
            {
                mProcessService.OpenInFileExplorer(filePath);
            }
            else
            {
                mProcessService.StartProcess(filePath, arguments);
            }
        }

        /// <summary>
        /// Returns if the shortcut is available.
        /// </summary>
        /// <param name="shortcut">Application packaging shortcut. </param>
        public bool IsShortcutAvailable(ApplicationShortcut shortcut)
        {
            // RobotSDKWindowsBrowser is the only shortcut that can report unavailable; every other
            // value returns true, even when its folder or file may not exist.
            if (shortcut == ApplicationShortcut.RobotSDKWindowsBrowser)
            {
                mRobotManagerServerModel = mRobotManagerServerModel ?? mCommonConfigService.GetServerModel(ServerType.RobotManager);
                // A model that exists but is not Enabled also counts as unavailable.
                return mRobotManagerServerModel != null && mRobotManagerServerModel.Enabled;
            }

            return true;
        }        
    }
}
