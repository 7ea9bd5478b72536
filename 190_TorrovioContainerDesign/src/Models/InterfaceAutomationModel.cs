namespace Torrovio.Container.Design.Models
{
    /// <summary>
    /// An automation scoped in a container's interface, with whom it is visible to.
    /// </summary>
    public class InterfaceAutomationModel : InterfaceComponentModel
    {
        public InterfaceVisibilityType ScopedVisibility { get; set; }
    }

    /// <summary>
    /// Whom a scoped member is visible to: public (external) members outside the container too, the others
    /// only within it.
    /// </summary>
    public enum InterfaceVisibilityType
    {
        Private,
        Public,
        Composite
    }
}
