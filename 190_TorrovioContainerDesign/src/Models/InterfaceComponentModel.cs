namespace Torrovio.Container.Design.Models
{
    /// <summary>
    /// A component (automation or form) scoped in a container's interface: its id and the path of its file.
    /// </summary>
    public class InterfaceComponentModel : BaseInterfaceItemModel
    {
        public string Id { get; set; }

        public string Path { get; set; }
    }
}
