/*
 * Builds the list of sample questions offered to the user, choosing the source by connection mode.
 * In RMServer mode the questions model comes straight from configuration. In any other mode the
 * questions come from a history model, taken either from the stored history or from the configured
 * demo JSON file. Each response's Question becomes one sample question. A null result means there
 * is nothing to show, and error carries a message when the source file could not be used.
 */
namespace Torrovio.AI.Design.Services
{
    using System.Linq;

    using Torrovio.AI.Design.Models;
    using Torrovio.RaltaRix;
    using Torrovio.Shared;

    [Service(typeof(IBuddyQuestionsLoader), ServiceType.Designer, SupportedContainers.All)]
    public class BuddyQuestionsLoader : IBuddyQuestionsLoader
    {
        /// <summary>
        /// The text matches the loader's missing-file message, so a blank configured path and an
        /// absent file look the same to the user.
        /// </summary>
        private const string NOSOURCE_MESSAGE = "Cannot find the source file at the location that you configured.";

        private readonly IConfigurationService mConfigurationService;
        private readonly IBuddyHistoryLoaderService mBuddyHistoryLoaderService;
        private readonly IBuddyConfigService mBuddyConfigService;
        private readonly IBuddyConnectionService mBuddyConnectionService;

        public BuddyQuestionsLoader(
            IConfigurationService configurationService,
            IBuddyHistoryLoaderService buddyHistoryLoaderService,
            IBuddyConfigService buddyConfigService,
            IBuddyConnectionService buddyConnectionService)
        {
            this.mConfigurationService = configurationService;
            this.mBuddyHistoryLoaderService = buddyHistoryLoaderService;
            this.mBuddyConfigService = buddyConfigService;
            this.mBuddyConnectionService = buddyConnectionService;
        }

        public BuddyQuestionsModel GetModel(out string error)
        {
            // Cleared first so that paths which never set a message return null in error.
            error = null;
            //During RM Server mode, load the questions from the configuration
            if (this.mBuddyConnectionService.ConnectionMode == BuddyConnectionMode.RMServer)
            {
                // The success flag from Load is not inspected here. The model is returned as Load
                // leaves it, and error stays null.
                this.mConfigurationService.Load(out BuddyQuestionsModel model);
                return model;
            }
            //During demo mode load the demo source
            var demoConfig = this.mBuddyConfigService.GetConfigModel().DemoModeConfigModel;
            BuddyHistoryModel sourceModel;
            // Every connection mode other than RMServer reaches this point.
            if (demoConfig.UseHistoryAsSource)
            {
                // If the stored history cannot be loaded, a null model is returned with error
                // still null.
                sourceModel = this.mBuddyHistoryLoaderService.GetHistoryModel();
            }
            else
            {
                // The blank path is checked here because GetDemoModeSourceModel throws on a blank
                // path instead of reporting an error.
                if (string.IsNullOrWhiteSpace(demoConfig.Source))
                {
                    error = NOSOURCE_MESSAGE;
                    return null;
                }
                sourceModel = this.mBuddyHistoryLoaderService.GetDemoModeSourceModel(demoConfig.Source, out error);
            }

            if (sourceModel is null)
            {
                return null;
            }
            var questionModel = new BuddyQuestionsModel()
            {
                SampleQuestions = sourceModel.Responses.Select(response=>response.Question).ToList()
            };
            return questionModel;
        }
    }
}
