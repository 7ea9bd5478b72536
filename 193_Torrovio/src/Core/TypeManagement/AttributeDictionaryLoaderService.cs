/*
 * Loads the attribute dictionary model from the configuration service on the first GetModel call
 * and caches it in this instance. If the configuration service reports a failed load, an empty
 * AttributeDictionaryModel is cached instead. The service is registered as transient, so each
 * resolved instance loads the model again on its own first call.
 */
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Core.Models;

namespace Torrovio.Core.TypeManagement
{
    /// <summary>
    ///     This implements a loader service that loads the attribute dictionary.
    /// </summary>
    /// <remarks>This service cannot be replaced.</remarks>
    [Service(typeof(IAttributeDictionaryLoaderService), ServiceType.Transient)]
    public class AttributeDictionaryLoaderService : IAttributeDictionaryLoaderService
    {
        private readonly IConfigurationService mConfigurationService;
        private AttributeDictionaryModel mModel;
        public AttributeDictionaryLoaderService(IConfigurationService configurationService)
        {
            mConfigurationService = configurationService;
        }

        /// <summary>
        ///     Gets the attribute dictionary model.
        /// </summary>
        /// <returns>The configuration model containing the types from the attribute dictionary.</returns>
        public AttributeDictionaryModel GetModel()
        {
            // Later calls return the same cached object without touching the configuration
            // service.
            if (mModel != null)
                return mModel;

            // Load model.
            if(!mConfigurationService.Load(out mModel)) mModel = new AttributeDictionaryModel();
            
            // Returns the loaded model, or an empty one if Load returned false.
            return mModel;
        }
    }
}
