namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// What the workspace's assets (packages taken into the project) allow: which paths are assets, their roots and items.
    /// </summary>
    public interface IWorkspaceAssetCapabilitiesService
    {
        /// <summary>
        /// Whether the project can hold assets.
        /// </summary>
        bool SupportsAssets();

        bool IsProjectAsset(string path);

        bool IsAssetRoot(string path);

        bool IsAssetItem(string path);

        /// <summary>
        /// The path of the file of the given id, looked up in the asset (or project) the calling path belongs to.
        /// </summary>
        string GetFilePathById(string id, string callingPath);

        string GetFileDescription(string path);
    }
}
