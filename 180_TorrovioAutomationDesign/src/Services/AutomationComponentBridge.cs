/*
 * Answers whether a component is an automation entry point or exit point by asking the component
 * info service for its component type and testing whether EntryPoint or ExitPoint is assignable
 * from it. Any other kind returns false.
 */
using RaltaRix;
using RaltaRix.Automation;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using System;
using System.ComponentModel;

namespace Torrovio.Automation.Design.Services
{
    [Service(typeof(IAutomationComponentBridge), ServiceType.Transient, SupportedContainers.Studio)]
    public class AutomationComponentBridge : IAutomationComponentBridge
    {
        private readonly IComponentInfoService mComponentInfoService;

        public AutomationComponentBridge(IComponentInfoService componentInfoService)
        {
            mComponentInfoService = componentInfoService;
        }

        public bool IsComponentKind(IComponent component, AutomationComponentKind kind)
        {
            if (component == null)
                throw new ArgumentNullException(nameof(component));

            // IsAssignableFrom lets subclasses count too. The tested type comes from the info
            // service, not from component.GetType().
            switch(kind)
            {
                case AutomationComponentKind.EntryPoint:
                    return typeof(EntryPoint).IsAssignableFrom(mComponentInfoService.GetComponentType(component));
                case AutomationComponentKind.ExitPoint:
                    return typeof(ExitPoint).IsAssignableFrom(mComponentInfoService.GetComponentType(component));
            }

            return false;
        }
    }
}
