/*
 * Decides how to start the legacy automate capability from the adapter design components open in
 * the designer. With none open it runs with no preset. With exactly one open it passes that
 * adapter's ID. With two or more open it sets UseOpenApplications and passes no single adapter.
 */
using System.Linq;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Interop;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    [Service(typeof(ILegacyAutomateOpenApplicationsCapability), ServiceType.Instance, SupportedContainers.VisualStudio | SupportedContainers.RaltaRixDesigner)]
    public class LegacyAutomateOpenApplicationsCapability : BaseCapability, ILegacyAutomateOpenApplicationsCapability
    {
        private readonly IDesignerShell mDesignerShell;
        private readonly IComponentInfoService mComponentInfoService;

        public LegacyAutomateOpenApplicationsCapability(IDIProvider diProvider, IDesignerShell designerShell,
            IComponentInfoService componentInfoService)
            : base(diProvider)
        {
            mDesignerShell = designerShell;
            mComponentInfoService = componentInfoService;
        }

        public override void Execute()
        {
            // Materialized once so the count checks and the single-element lookup below all see
            // the same snapshot of open adapters.
            var openAdapters = mDesignerShell.GetOpenDesignComponents()
                .Where(dc => mComponentInfoService.IsDesignComponentKind(dc.Id, DesignComponentKind.Adapter)).ToArray();

            if (openAdapters.Length == 0)
            {
                ExecuteCapability<ILegacyAutomateCapability>();
                return;
            }

            if (openAdapters.Length == 1)
            {
                ExecuteCapability<ILegacyAutomateCapability>(capability => capability.AdapterId = openAdapters[0].Id);
                return;
            }

            // With two or more open adapters, no AdapterId is set, so the capability is left to
            // work across all open applications.
            ExecuteCapability<ILegacyAutomateCapability>(capability => capability.UseOpenApplications = true);
        }
    }
}
