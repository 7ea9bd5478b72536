namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// The resource manager of the workspace's own resource file (see IResourceFactory.CreateWorkspaceResources).
    /// </summary>
    public interface IWorkspaceResourceManager : IResourceManager
    {
    }
}
