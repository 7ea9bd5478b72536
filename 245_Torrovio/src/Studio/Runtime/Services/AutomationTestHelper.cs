/*
 * Decides whether an automation can be tested and collects the component ids a test run must
 * start. CanTest requires an entry point, or a connectable event when events are allowed. It then
 * rejects runs where more than one adapter dependency would listen to IE. GetStartupIds builds the
 * list from three sources: the automation itself, its dependencies that are neither objects nor
 * adapters, and the distinct context ids of all dependencies. GetDefaultValue returns a type's
 * default value, except that DateTime gets today's date.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Torrovio.Core.ComponentServices;
using Torrovio.Shared;
using Torrovio.RaltaRix.Services;
using Torrovio.Design.Services;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;

namespace Torrovio.Studio.Runtime.Services
{
    [Service(typeof (IAutomationTestHelper), ServiceType.Transient, SupportedContainers.DesignRunActiveLink)]
    public class AutomationTestHelper : IAutomationTestHelper
    {
        private readonly IDIProvider mDIProvider;
        private readonly IDesignComponentDependenciesService mDesignComponentDependenciesService;

        private readonly IComponentInfoService mComponentInfoService;

        private readonly IContextHelperService mContextHelperService;

        public AutomationTestHelper(IDIProvider diProvider, IDesignComponentDependenciesService designComponentDependenciesService, IComponentInfoService componentInfoService, IContextHelperService contextHelperService)
        {
            mDIProvider = diProvider;
            mDesignComponentDependenciesService = designComponentDependenciesService;
            mComponentInfoService = componentInfoService;
            mContextHelperService = contextHelperService;
        }


        public object GetDefaultValue(Type type)
        {
            if (type is null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // DateTime gets today's date at midnight instead of DateTime.MinValue.
            if (type == typeof(DateTime))
            {
                return DateTime.Today;
            }
            return type.GetDefaultValue();
        }

        public bool CanTest(IAutomator automator, out bool hasEntryPoint, out string errorMessage)
        {
            // Events are allowed by default.
            return CanTest(automator, true, out hasEntryPoint, out errorMessage);
        }

        public bool CanTest(IAutomator automator, bool allowEvents, out bool hasEntryPoint, out string errorMessage)
        {
            if (automator is null)
            {
                throw new ArgumentNullException(nameof(automator));
            }

            errorMessage = null;

            hasEntryPoint = false;
            hasEntryPoint = automator.GetEntryPointMethodInfo() != null;

            // Without an entry point, the automation is still testable if it has a connectable
            // event and events are allowed. The message mentions events only when allowEvents is
            // true, reading "Entry Point or Event".
            if (!hasEntryPoint)
            {
                if (!automator.HasConnectableEvent() || !allowEvents)
                {
                    errorMessage =
                        $"Cannot test an automation that does not have an Entry Point{(allowEvents ? " or Event" : string.Empty)}.";
                    return false;
                }
            }

            IEnumerable<string> dependencies = mDesignComponentDependenciesService.GetDependencies(automator);
            // Keeps only Adapter dependencies. The query is lazy and asks the component info
            // service again each time it is enumerated.
            IEnumerable<ComponentIdentity> apps = dependencies.Where(d => mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(d), DesignComponentKind.Adapter)).Select(d => new ComponentIdentity(d));

            IAdapterInfoService adapterInfoService = mDIProvider.GetInstance<IAdapterInfoService>();
            // Counts adapter dependencies for which WillListenToIe is true. Two or more, e.g. two
            // IE-listening apps, refuse the test; one or zero pass.
            int ieListeners = apps?.Count(id => adapterInfoService.WillListenToIe(id.ToString())) ?? 0;
            if (ieListeners > 1)
            {
                errorMessage =
                    "Testing two applications that both interact with IE compatibility mode pages is not currently supported. Use ‘Run all’ instead.";
                return false;
            }

            return true;
        }

        public IEnumerable<ComponentIdentity> GetStartupIds(IAutomator automator, out bool hasAdapter)
        {
            if (automator is null)
            {
                throw new ArgumentNullException(nameof(automator));
            }
            
            // The automation itself is always the first id.
            List<ComponentIdentity> startupIds = new List<ComponentIdentity>{automator.UniqueId};

            IEnumerable<string> dependencies = mDesignComponentDependenciesService.GetDependencies(automator);

            // Objects and adapters are left out of the startup ids; whether any adapter exists is
            // reported through hasAdapter instead.
            IEnumerable<string> startupDependencies = dependencies.Where(d => !mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(d), DesignComponentKind.Object) && !mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(d), DesignComponentKind.Adapter));
            startupIds.AddRange(startupDependencies.Select(d => new ComponentIdentity(d)));

            // Each dependency maps to its context id, with duplicates and empty ids dropped. For
            // example, one context shared by three dependencies is added once.
            IEnumerable<ComponentIdentity> contexts = dependencies.Select(d => mContextHelperService.GetContextId(d)).Distinct().Where(contextId => !string.IsNullOrEmpty(contextId)).Select(d => new ComponentIdentity(d));
            startupIds.AddRange(contexts);
            hasAdapter = dependencies.Any(d => mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(d), DesignComponentKind.Adapter));

            return startupIds;
        }
    }
}
