using Torrovio.Core.ScopedMembers.Models;

namespace Torrovio.Container.Design.Models
{
    /// <summary>
    /// An event of a container's interface: either redirected to an event of a scoped component (simple),
    /// or fabricated by the container under its own name (advanced).
    /// </summary>
    public class InterfaceEventModel : BaseInterfaceItemModel
    {
        public RedirectedEventModel RedirectedEvent { get; set; }

        public string FabricatedEventName { get; set; }
    }
}
