/*
 * Finds the automation designer for a component id by looking the component up in the dictionary
 * service and asking the component's site for an IAutomationDesigner.
 */
using RaltaRix;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using System;

namespace Torrovio.Automation.Design.Services
{
    [Service(typeof(IAutomationDesignerResolver), ServiceType.Singleton, SupportedContainers.Studio)]
    public class AutomationDesignerResolver : IAutomationDesignerResolver
    {
        private readonly IComponentDictionaryService mComponentDictionary;

        public AutomationDesignerResolver(IComponentDictionaryService componentDictionary)
        {
            this.mComponentDictionary = componentDictionary;
        }

        public IAutomationDesigner GetAutomationDesigner(ComponentIdentity id)
        {
            if (ComponentIdentity.IsNullOrEmpty(id))
                throw new ArgumentNullException(nameof(id));

            // An unknown id returns null, while an empty id throws.
            if (!this.mComponentDictionary.TryGet(id, out var comp))
                return null;

            return comp.Site.GetService<IAutomationDesigner>(false);
        }
    }
}
