using System.Collections.Generic;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Workspace loader service
    /// </summary>
    public interface IWorkspaceLoaderService
    {
        /// <summary>
        /// Gets model
        /// </summary>
        /// <param name="workspaceFile">Workspace file</param>
        WorkspaceModel GetModel(string workspaceFile);

        /// <summary>
        /// Updates workspace file with model from memory
        /// </summary>
        /// <param name="model">Model</param>
        /// <param name="newWorkspaceFile">File to update</param>
        void UpdateWorkspaceFile(WorkspaceModel model, string newWorkspaceFile);

        /// <summary>
        /// Moves model item
        /// </summary>
        /// <param name="item">Item</param>
        /// <param name="newParent">New parent</param>
        /// <param name="path">New path</param>
        void MoveItem(WorkspaceItemModel item, IWorkspaceItem newParent, string path);

        /// <summary>
        /// Removes model item
        /// </summary>
        /// <param name="item">Item</param>
        void RemoveItem(WorkspaceItemModel item);

        /// <summary>
        /// Renames model item
        /// </summary>
        /// <param name="item">Item</param>
        /// <param name="newPath">New path</param>
        void RenameItem(WorkspaceItemModel item, string newPath);

        /// <summary>
        /// Gets all children of an item
        /// </summary>
        /// <param name="item">Item</param>
        IEnumerable<WorkspaceItemModel> GetAllChildren(IWorkspaceItem item);
    }
}
