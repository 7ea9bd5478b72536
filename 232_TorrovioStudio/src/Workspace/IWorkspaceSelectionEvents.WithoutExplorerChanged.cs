using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Subscriber contract for changes to the selected workspace item.
    /// </summary>
    public interface IWorkspaceSelectionEvents
    {
        /// <summary>
        /// Notifies workspace selection changed
        /// </summary>
        /// <param name="item"></param>
        void NotifyWorkspaceSelectionChanged(IWorkspaceItem item);
    }
}
