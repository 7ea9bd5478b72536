using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
	/// <summary>Represents the workspace events interface.</summary>
	public interface IWorkspaceEvents
	{
		/// <summary>Notify this object workspace is opening.</summary>
		/// <param name="workspace">The workspace.</param>
		void NotifyWorkspaceOpening(string workspace);

		/// <summary>Notify this object workspace opened.</summary>
		/// <param name="workspace">The workspace.</param>
		void NotifyWorkspaceOpened(string workspace);

		/// <summary>Notify this object workspace closing.</summary>
		/// <param name="workspace">The workspace.</param>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool NotifyWorkspaceClosing(string workspace);

		/// <summary>Notify this object the close is cancelled.</summary>
		/// <param name="workspace">The workspace.</param>
		void NotifyWorkspaceClosingCancelled(string workspace);

		/// <summary>Notify this object workspace closed.</summary>
		/// <param name="workspace">The workspace.</param>
		void NotifyWorkspaceClosed(string workspace);

		/// <summary>Notify this object the workspace has been renamed.</summary>
		/// <param name="oldWorkspace">Old workspace.</param>
		/// <param name="newWorkspace">New workspace.</param>
		void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace);

		/// <summary>Notifies the item added.</summary>
		/// <param name="path">Full pathname of the file.</param>
		/// <param name="type">The type.</param>
		void NotifyWorkspaceItemAdded(string path, ItemType type);

		/// <summary>Notify this object the item has been renamed.</summary>
		/// <param name="oldPath">Old full pathname of the file.</param>
		/// <param name="newPath">New full pathname of the file.</param>
		/// <param name="type">The type.</param>
		void NotifyWorkspaceItemRenamed(string oldPath, string newPath, ItemType type);

		/// <summary>Notifies the item deleted.</summary>
		/// <param name="path">Full pathname of the file.</param>
		/// <param name="type">The type.</param>
		void NotifyWorkspaceItemDeleted(string path, ItemType type);
	}
}
