namespace Torrovio.GlobalContainer.Design.Services
{
    /// <summary>
    /// The control that shows the tree of an asset global container.
    /// </summary>
    public interface IAssetGlobalContainerControl
    {
    }
}
