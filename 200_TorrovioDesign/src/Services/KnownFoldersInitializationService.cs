/*
 * Startup step that makes sure a fixed set of subfolders exists under the user's AppData
 * configuration location. Initialize resolves that location once, combines it with each folder
 * name and creates only the folders the directory service reports as missing, so calling it again
 * leaves existing folders untouched.
 */
using RaltaRix;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.Collections.Generic;
using System.IO;

namespace Torrovio.Design.Services
{
    [Service(typeof(IKnownFoldersInitializationService),ServiceType.Singleton, SupportedContainers.DevStudio)]
    public class KnownFoldersInitializationService : IKnownFoldersInitializationService, IStartupInitialization
    {
        private readonly IConfigurationLocationService mConfigurationLocationService;
        private readonly IDirectoryService mDirectoryService;

        /// <summary>
        /// Folder names relative to AppData; adding a name here is enough for Initialize to create
        /// it.
        /// </summary>
        private List<string> mAppDataFolders = new List<string>(new[]
        {
            "Analyzers", 
            "Assets", 
            "Extensions", 
            "PublicAssemblies",
            "Temp",
            "UI Connectors"
        });

        public KnownFoldersInitializationService(IConfigurationLocationService configurationLocationService, IDirectoryService directoryService)
        {
            mConfigurationLocationService = configurationLocationService;
            mDirectoryService = directoryService;
        }

        public void Initialize()
        {
            var appData= mConfigurationLocationService.GetUserLocation(Shared.ConfigurationLocation.AppData);
            mAppDataFolders.ForEach(folder =>
            {
                // For example, folder "Temp" becomes the AppData location joined to Temp with the
                // platform's path separator.
                var fullPathToCheck = Path.Combine(appData, folder);
                if (!mDirectoryService.DirectoryExists(fullPathToCheck))
                {
                    mDirectoryService.CreateDirectory(fullPathToCheck);
                }
            });
        }
    }
}
