/*
 * Answers two yes/no questions about a design-time component. The identity is resolved to an
 * IComponent through the dictionary service, and a named boolean property is then read through the
 * component info service. Both methods follow the same order of validating, resolving and reading,
 * and hold no state beyond the two injected services.
 */
using System;
using System.ComponentModel;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix.Design;

namespace Torrovio.ExpressTranslators.Design
{
    public class AdapterControlInfoService : IAdapterControlInfoService
    {
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IComponentInfoService mComponentInfoService;

        public AdapterControlInfoService(IComponentDictionaryService componentDictionaryService,
                                         IComponentInfoService componentInfoService)
        {
            mComponentDictionaryService = componentDictionaryService;
            mComponentInfoService = componentInfoService;
        }

        public bool UsesExtension(global::RaltaRix.Design.ComponentIdentity componentId)
        {
            // Null and empty identities both raise ArgumentNullException before any lookup is
            // attempted.
            if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(componentId)) throw (new ArgumentNullException("componentId"));

	        IComponent component = mComponentDictionaryService.Get(componentId, true);
	        return mComponentInfoService.GetPropertyValue<bool>(component, "UsesExtension");
        }
        
        public bool UsesUIConnector(global::RaltaRix.Design.ComponentIdentity componentId)
        {
            if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(componentId)) throw (new ArgumentNullException("componentId"));

	        IComponent component = mComponentDictionaryService.Get(componentId, true);
	        // This uses the same lookup as UsesExtension but reads the UsesUIConnector property
	        // instead.
	        return mComponentInfoService.GetPropertyValue<bool>(component, "UsesUIConnector");
        }
    }
}
