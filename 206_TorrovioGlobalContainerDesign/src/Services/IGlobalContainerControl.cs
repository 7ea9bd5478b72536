namespace Torrovio.GlobalContainer.Design.Services
{
    /// <summary>
    /// The control that shows the tree of a global container.
    /// </summary>
    public interface IGlobalContainerControl
    {
    }
}
