using RaltaRix.Design;
using Torrovio.RaltaRix;

namespace Torrovio.Container.Design.Models
{
    /// <summary>
    /// The kind of interface member the create member dialog adds.
    /// </summary>
    public enum InterfaceMemberType
    {
        Property,
        Event
    }

    /// <summary>
    /// What the create member dialog is opened for: the kind of member to add, and the kind and id of the
    /// container (an application or a utility) that gets it.
    /// </summary>
    public class InterfaceMemberArgsModel
    {
        public InterfaceMemberArgsModel(InterfaceMemberType interfaceMemberType, DesignComponentKind ownerKind, ComponentIdentity ownerId)
        {
            InterfaceMemberType = interfaceMemberType;
            OwnerKind = ownerKind;
            OwnerId = ownerId;
        }

        public InterfaceMemberType InterfaceMemberType { get; }

        public DesignComponentKind OwnerKind { get; }

        public ComponentIdentity OwnerId { get; }
    }
}
