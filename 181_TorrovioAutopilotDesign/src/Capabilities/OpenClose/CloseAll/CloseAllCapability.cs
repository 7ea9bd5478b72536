/*
 * Closes every open designer through the shared close-all capability and reports a fixed closing
 * message.
 */
using System.Collections.Generic;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.OpenClose.CloseAll
{
    [Service(typeof(ICloseAllCapability), ServiceType.DesignService, ContainerFilter = SupportedContainers.Studio)]
    public class CloseAllCapability : BaseCloseAllCapability, ICloseAllCapability
    {
        public CloseAllCapability(IDIProvider diProvider)
            : base(diProvider)
        {
        }

        public override string CloseAllResponse => "All open project items have been closed.";

        /// <summary>
        /// Returns the open designer list unfiltered, with the active designer included, unlike
        /// CloseAllButThisCapability.
        /// </summary>
        public override IEnumerable<Torrovio.Core.Shared.FileInformation> GetFilesToClose()
        {
            return DesignerIndexService.GetOpenDesigners();
        }
    }
}
