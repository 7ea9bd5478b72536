/*
 * Closes every open designer except the active one, as an override of the shared close-all
 * capability.
 */
using System.Collections.Generic;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.OpenClose.CloseAll
{
    [Service(typeof(ICloseAllButThisCapability), ServiceType.DesignService, ContainerFilter = SupportedContainers.Studio)]
    public class CloseAllButThisCapability : BaseCloseAllCapability, ICloseAllButThisCapability
    {
        public CloseAllButThisCapability(IDIProvider diProvider)
            : base(diProvider)
        {
        }

        public override string CloseAllResponse => "All open project items have been closed except for the current one.";

        public override IEnumerable<Torrovio.Core.Shared.FileInformation> GetFilesToClose()
        {
            var activeDesigner = DesignerIndexService.GetActiveDesigner();
            // With no active designer the id becomes empty, so every open designer with a
            // non-empty id is selected for closing.
            var activeDesignerId = activeDesigner?.Id ?? string.Empty;

            // Where is deferred: the active id is fixed now, but the filtering happens only when
            // the caller enumerates the result.
            return DesignerIndexService.GetOpenDesigners().Where(f => f.Id != activeDesignerId);
        }
    }
}
