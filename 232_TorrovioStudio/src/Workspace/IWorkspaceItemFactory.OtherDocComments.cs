using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Factory for workspace item models
    /// </summary>
    public interface IWorkspaceItemFactory
    {
        /// <summary>
        /// Creates workspace item model
        /// </summary>
        /// <param name="parent">Parent</param>
        /// <param name="type">Type</param>
        /// <param name="path">Path</param>
        WorkspaceItemModel CreateWorkspaceItem(IWorkspaceItem parent, ItemType type, string path);

        /// <summary>
        /// Updates workspace item model
        /// </summary>
        void UpdateWorkspaceItem(WorkspaceItemModel item);

        /// <summary>
        /// Extracts a fileType from a path. These are the same that are used in workspace file.
        /// </summary>
        /// <param name="path"></param>
        int GetFileType(string path);
    }
}
