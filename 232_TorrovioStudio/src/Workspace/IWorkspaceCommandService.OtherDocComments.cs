using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Workspace commands
    /// </summary>
    public interface IWorkspaceCommandService
    {
        /// <summary>
        /// Determines if item can be opened
        /// </summary>
        bool CanOpen(IWorkspaceItem item);

        /// <summary>
        /// Determines if selected item can be opened
        /// </summary>
        bool CanOpen();

        /// <summary>
        /// Determines if selected item can be renamed
        /// </summary>
        bool CanRename();

        /// <summary>
        /// Determines if selected item can be deleted
        /// </summary>
        bool CanDelete();

        /// <summary>
        /// Opens a workspace item
        /// </summary>
        bool Open(IWorkspaceItem item);

        /// <summary>
        /// Opens selected workspace item
        /// </summary>
        bool Open();

        /// <summary>
        /// Renames selected item
        /// </summary>
        bool Rename();

        /// <summary>
        /// Deletes selected items
        /// </summary>
        bool Delete();
    }
}
