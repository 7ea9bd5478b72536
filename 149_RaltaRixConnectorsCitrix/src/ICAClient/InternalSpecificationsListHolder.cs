using System.Collections.Generic;

namespace RaltaRix.Connectors.Citrix.ICAClient
{
    /// <summary>
    /// Holds the specifications read back by DismissalSpecificationList.Deserialize.
    /// </summary>
    internal class InternalSpecificationsListHolder
    {
        public List<Torrovio.RaltaRix.Citrix.DismissalSpecification> Specifications { get; set; }
    }
}
