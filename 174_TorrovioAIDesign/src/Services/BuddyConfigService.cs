/*
 * Loads the "DocumentationHelp" configuration section on every call, with no caching. When the
 * section is missing, it logs a warning and returns one default model instance.
 */
namespace Torrovio.AI.Design.Services
{
    using Torrovio.AI.Design.Models;
    using Torrovio.Design;
    using Torrovio.RaltaRix;
    using Torrovio.Shared;

    [Service(typeof(IBuddyConfigService), ServiceType.Singleton, SupportedContainers.StudioCommand)]
    public class BuddyConfigService : IBuddyConfigService
    {
        private readonly IConfigurationService mConfigurationService;
        private readonly ILogger mLogger;
        /// <summary>
        /// The same default instance is returned on every miss, so a caller that changes it changes
        /// what later callers receive.
        /// </summary>
        private readonly BuddyConfigSectionModel mDefaultConfigModel = new BuddyConfigSectionModel();

        public BuddyConfigService(IConfigurationService configurationService, ILogger logger)
        {
            this.mConfigurationService = configurationService;
            this.mLogger = logger;
        }

        public BuddyConfigSectionModel GetConfigModel()
        {
            // A null model means the section was not found. The default is returned instead of
            // null.
            this.mConfigurationService.Load("DocumentationHelp", out BuddyConfigSectionModel configModel);
            if (configModel == null)
            {
                this.mLogger.LogWarning<BuddyHistoryLoaderService>(StudioLoggerConsts.AI, "Configuration section: 'DocumentationHelp' not found.");
                return this.mDefaultConfigModel;
            }

            return configModel;
        }
    }
}
