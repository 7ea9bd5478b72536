/*
 * Starts the automate capability and configures it by how many adapter components are open in the
 * designer shell: none, exactly one, or several.
 */
using System.Linq;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Services;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    [Service(typeof(IAutomateOpenApplicationsCapability), ServiceType.TransientPerContainer)]
    public class AutomateOpenApplicationsCapability : BaseCapability, IAutomateOpenApplicationsCapability
    {
        private readonly IDesignerShell mDesignerShell;
        private readonly IComponentInfoService mComponentInfoService;

        public AutomateOpenApplicationsCapability(IDIProvider diProvider, IDesignerShell designerShell, IComponentInfoService componentInfoService) : base(diProvider)
        {
            mDesignerShell = designerShell;
            mComponentInfoService = componentInfoService;
        }

        /// <summary>
        /// Exactly one ExecuteCapability call runs per Execute, and the adapter count chooses which
        /// one.
        /// </summary>
        public override void Execute()
        {
            // The kind is checked by id on each open design component, and the result is an array,
            // so its length and first item come from one query.
            var appAdapters = mDesignerShell.GetOpenDesignComponents().Where(dc => mComponentInfoService.IsDesignComponentKind(dc.Id, DesignComponentKind.Adapter)).ToArray();

            if (appAdapters.Length == 0)
            {
                // Open a new Adapter
                ExecuteCapability<IAutomateCapability>(null);
            }
            else if (appAdapters.Length == 1)
            {
                // With one adapter, the capability is pointed at that adapter's id.
                ExecuteCapability<IAutomateCapability>(capability => capability.AdapterId = appAdapters[0].Id);
            }
            else
            {
                // Multiple adapters suggestion. We don't pass along any ID because it could change and it's confusing to pass along when there are multiple.
                ExecuteCapability<IAutomateCapability>(capability => capability.UseOpenApplications = true);
            }
        }
    }
}
