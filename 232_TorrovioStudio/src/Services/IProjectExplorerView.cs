namespace Torrovio.Studio.Services
{
    /// <summary>
    /// The service key of the item explorer's tree view (ProjectExplorerView), a singleton.
    /// </summary>
    public interface IProjectExplorerView
    {
    }

    /// <summary>
    /// The service key of the item explorer's properties view (ProjectExplorerPropertiesView), a singleton.
    /// </summary>
    public interface IProjectExplorerPropertiesView
    {
    }
}
