using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Subscriber contract for workspace lifecycle and item changes. NotifyWorkspaceClosing returns
    /// a bool, unlike the other notifications, so a subscriber can answer the close request.
    /// </summary>
    public interface IWorkspaceEvents
    {
        /// <summary>
        /// Notifies workspace is about to be opened
        /// </summary>
        void NotifyWorkspaceOpening(string workspace);

        /// <summary>
        /// Notifies workspace is opened
        /// </summary>
        void NotifyWorkspaceOpened(string workspace);

        /// <summary>
        /// Notifies workspace is about to be closed
        /// </summary>
        bool NotifyWorkspaceClosing(string workspace);

        /// <summary>
        /// Nofities workspace closing is cancelled
        /// </summary>
        /// <param name="workspace"></param>
        void NotifyWorkspaceClosingCancelled(string workspace);

        /// <summary>
        /// Notifies workspace is closed
        /// </summary>
        void NotifyWorkspaceClosed(string workspace);

        /// <summary>
        /// Notifies workspace is renamed
        /// </summary>
        /// <param name="oldWorkspace"></param>
        /// <param name="newWorkspace"></param>
        void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace);

        /// <summary>
        /// Notifies item added
        /// </summary>
        /// <param name="path"></param>
        /// <param name="type"></param>
        void NotifyWorkspaceItemAdded(string path, ItemType type);

        /// <summary>
        /// Notifies item renamed
        /// </summary>
        /// <param name="oldPath"></param>
        /// <param name="newPath"></param>
        /// <param name="type"></param>
        void NotifyWorkspaceItemRenamed(string oldPath, string newPath, ItemType type);

        /// <summary>
        /// Notifies item deleted
        /// </summary>
        /// <param name="path"></param>
        /// <param name="type"></param>
        void NotifyWorkspaceItemDeleted(string path, ItemType type);
    }
}
