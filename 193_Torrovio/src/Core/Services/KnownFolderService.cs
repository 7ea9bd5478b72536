/*
 * Resolves the application's standard folders on demand, recomputing each path on every read.
 * App-data and program-data paths come from the configuration location service. The log, public
 * assembly and task-model folders prefer a path from the configuration service and fall back to
 * the app-data locations. The install folder comes from the app domain, and the native foundation
 * folder comes from an environment variable, which is null when that variable is unset. Properties
 * built through GetFolderPath also create their directory, so reading them can change the disk.
 */
namespace Torrovio.Core.Services
{
    using System;
    using System.IO;
    using Torrovio.Core.Services;
    using RaltaRix;
    using RaltaRix.Services;
    using Torrovio.Shared;
    using static Torrovio.Core.KnownFolderConsts;

    /// <summary>
    /// Defines the known folder service.
    /// </summary>
    [Service(typeof(IKnownFolderService))]
    public class KnownFolderService : IKnownFolderService
    {
        private readonly IConfigurationLocationService mConfigurationLocationService;
        private readonly IDirectoryService mDirectoryService;
        private readonly IConfigurationService mConfigurationService;

        public KnownFolderService(
            IConfigurationLocationService configurationLocationService, IDirectoryService directoryService, IConfigurationService configurationService)
        {
            mConfigurationLocationService = configurationLocationService;
            mDirectoryService = directoryService;
            mConfigurationService = configurationService;
        }

        /// <inheritdoc />
        public string AppDataFolder => mConfigurationLocationService.GetUserLocation(ConfigurationLocation.AppData);

        /// <inheritdoc />
        public string BaseAppDataFolder => mConfigurationLocationService.GetBaseUserLocation(ConfigurationLocation.AppData);

        /// <inheritdoc />
        public string ProgramDataFolder => mConfigurationLocationService.GetBaseUserLocation(ConfigurationLocation.ProgramData);

        /// <inheritdoc />
        public string LogFolder => GetFolderPath(Path.Combine(mConfigurationService.GetBaseUserPath() ?? BaseAppDataFolder, LOGS));

        /// <inheritdoc />
        public string PublicAssembliesFolder => GetFolderPath(Path.Combine(mConfigurationService.GetUserPath() ?? AppDataFolder, PUBLIC_ASSEMBLIES));

        /// <inheritdoc />
        public string InstallFolder => AppDomain.CurrentDomain.BaseDirectory;

        /// <inheritdoc />
        public string PnfInstallFolder => Environment.GetEnvironmentVariable(PNF_VAR_NAME);

        /// <inheritdoc />
        public string TempFolder => GetFolderPath(Path.Combine(AppDataFolder, TEMP));

        /// <inheritdoc />
        public string TaskModelRecordingsFolder => GetFolderPath(
            Path.Combine(mConfigurationService.GetBaseUserPath() ?? BaseAppDataFolder, TASK_MODELS_RECORDINGS));

        /// <summary>
        /// Gets the specified folder path. The folder is created if needed.
        /// </summary>
        /// <param name="path">The folder path.</param>
        /// <returns>The folder path.</returns>
        private string GetFolderPath(string path)
        {
            // Every folder property that builds on disk passes through here: an existing folder is
            // reused and a missing one is created, and any error from the directory service
            // reaches the property getter.
            if (!mDirectoryService.DirectoryExists(path))
            {
                mDirectoryService.CreateDirectory(path);
            }
            return path;
        }
    }
}
