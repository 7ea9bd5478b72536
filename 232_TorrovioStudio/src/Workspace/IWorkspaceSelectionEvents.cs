using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
	/// <summary>
	/// Represents events that will notify when the workspace selection changes.
	/// </summary>
	public interface IWorkspaceSelectionEvents
	{
		/// <summary>Notify this object in this collection.</summary>
		/// <param name="item">The item.</param>
		void NotifyWorkspaceSelectionChanged(IWorkspaceItem item);

		/// <summary>Notify this object in this collection.</summary>
		/// <param name="explorerInfo">Information describing the explorer.</param>
		void NotifyWorkspaceExplorerChanged(ExplorerInfo explorerInfo);
	}
}
