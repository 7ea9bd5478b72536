using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.EnvironmentService.Interfaces;
using Torrovio.Shared;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;
using IStartupInitialization = Torrovio.RaltaRix.IStartupInitialization;

namespace Torrovio.Diagnostics.EnvironmentService
{
    /// <summary>
    /// Class that initialises all objects that load options for the application.
    /// Implements <see cref="IOptionInitializationService" />
    /// </summary>
    [Service(typeof(IOptionInitializationService))]
    public class OptionInitializationService : IOptionInitializationService, IStartupInitialization
    {
        /// <summary>
        /// Stays null until Initialize runs, and is replaced each time Initialize is called again.
        /// </summary>
        Services.ImageAnalyzerOptionsLoaderService mImageAnalyzerOptionsLoaderService;
        private readonly IDIContainer mContainer;

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionInitializationService"/> class.
        /// </summary>
        /// <param name="diContainer">The DI container.</param>
        public OptionInitializationService(IDIContainer diContainer)
        {
            // Only stored here; no lookup happens until Initialize.
            mContainer = diContainer;
        }

        /// <summary>
        /// Initialize the settings of all options services.
        /// </summary>
        public void Initialize()
        {
            // Resolving the loader here is the whole initialization step; the instance is only
            // kept in the field, and nothing else in this class uses it.
            mImageAnalyzerOptionsLoaderService = mContainer.TryGetInstance<Services.ImageAnalyzerOptionsLoaderService>();
        }
    }
}
