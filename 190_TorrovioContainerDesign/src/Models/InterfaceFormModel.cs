namespace Torrovio.Container.Design.Models
{
    /// <summary>
    /// A form or list scoped in a container's interface.
    /// </summary>
    public class InterfaceFormModel : InterfaceComponentModel
    {
    }
}
