using RaltaRix.Design;
using Torrovio.Core.ScopedMembers.Models;

namespace Torrovio.Container.Design.Models
{
    /// <summary>
    /// A property of a container's interface: either redirected to a property of a scoped component (simple),
    /// or read and written by its get and set automations (advanced).
    /// </summary>
    public class InterfacePropertyModel : BaseInterfaceItemModel
    {
        public RedirectedPropertyModel RedirectedProperty { get; set; }

        public ComponentIdentity GetAutomationId { get; set; }

        public ComponentIdentity SetAutomationId { get; set; }
    }
}
