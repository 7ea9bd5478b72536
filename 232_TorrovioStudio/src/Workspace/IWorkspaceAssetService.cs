namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Workspace asset operations.
    /// </summary>
    public interface IWorkspaceAssetService
    {
        /// <summary>
        /// Adds non-exported asset to workspace
        /// </summary>
        void AddAsset();

        /// <summary>
        /// Looks for space in .asset files for the file located at the specified path, and tries to follow the naming convension.
        /// </summary>
        /// <param name="path"></param>
        void AddAsset(string path);

        /// <summary>
        /// Updates asset workspace item.
        /// </summary>
        void UpdateAsset(string itemPath);

        /// <summary>
        /// Removes asset from the workspace
        /// </summary>
        /// <param name="path"></param>
        void RemoveAsset(string path);

        /// <summary>
        /// Determines whether an asset exists
        /// </summary>
        /// <param name="path"></param>
        bool AssetExists(string path);
    }
}
