using Torrovio.Studio.Services;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Workspace service
    /// </summary>
    public interface IWorkspaceService
    {
        /// <summary>
        /// Gets subscription
        /// </summary>
        ISubscriberService<IWorkspaceEvents> Subscription { get; }

        /// <summary>
        /// Workspace file
        /// </summary>
        string WorkspaceFile { get; }

        /// <summary>
        /// Workspace state
        /// </summary>
        WorkspaceState State { get; }

        /// <summary>
        /// Workspace model
        /// </summary>
        WorkspaceModel Model { get; }

        /// <summary>
        /// Selected path
        /// </summary>
        string SelectedPath { get; }

        /// <summary>
        /// Selected item
        /// </summary>
        IWorkspaceItem SelectedItem { get; }

        /// <summary>
        /// Determines if default workspace can be opened
        /// </summary>
        bool CanOpen();

        /// <summary>
        /// Determines if workspace can be opened
        /// </summary>
        bool CanOpen(string workspaceFile);

        /// <summary>
        /// Opens default workspace
        /// </summary>
        bool Open();

        /// <summary>
        /// Opens default workspace
        /// </summary>
        bool Open(string workspaceFile);

        /// <summary>
        /// Opens a workspace file
        /// </summary>
        bool Open(string workspaceFile, bool upgrade);

        /// <summary>
        /// Determines if item or directory content can be moved
        /// </summary> 
        bool CanMove(string oldPath, string newPath);

        /// <summary>
        /// Close workspace.
        /// </summary>
        bool Close();

        /// <summary>
        /// Adds item
        /// </summary>
        /// <param name="path">File path</param>
        /// <param name="itemType">Item type</param>
        WorkspaceItemModel AddItem(string path, ItemType itemType);

        /// <summary>
        /// Adds dependent item
        /// </summary>
        WorkspaceItemModel AddDependentItem(string parentPath, string path, ItemType itemType);

        /// <summary>
        /// Renames workspace
        /// </summary>
        void RenameWorkspace();

        /// <summary>
        /// Removes item
        /// </summary>
        /// <param name="item">Item</param>
        bool RemoveItem(WorkspaceItemModel item);

        /// <summary>
        /// Removes item
        /// </summary>
        /// <param name="item">Item</param>
        /// <param name="prompt">Request user confirmation when item has child items</param>
        bool RemoveItem(WorkspaceItemModel item, bool prompt);

        /// <summary>
        /// Renames item
        /// </summary>
        /// <param name="item">Item</param>
        /// <param name="newPath">New path</param>
        void RenameItem(WorkspaceItemModel item, string newPath);

        /// <summary>
        /// Moves item
        /// </summary>
        /// <param name="item">Item</param>
        /// <param name="newPath">New path</param>
        void MoveItem(WorkspaceItemModel item, string newPath);

        /// <summary>
        /// Notifies container item added
        /// </summary>
        /// <param name="path">File</param>
        /// <param name="parentPath">Parent file</param>
        void NotifyContainerItemAdded(string parentPath, string path);

        /// <summary>
        /// Notifies container item removed
        /// </summary>
        /// <param name="parentPath">File</param>
        /// <param name="fileInfo"></param>
        void NotifyContainerItemRemoved(string parentPath, string path, Core.Shared.FileInformation fileInfo);
    }
}
