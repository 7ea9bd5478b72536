namespace Torrovio.GlobalContainer.Design.Models
{
    /// <summary>
    /// The kind of an item of the global container tree.
    /// </summary>
    public enum ComponentType
    {
        Component,
        Folder,
        Variable
    }
}
