using Torrovio.Core.Shared;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
	/// <summary>
	/// Exposes methods for working with the workspace
	/// </summary>
	public interface IWorkspaceService
	{
		/// <summary>Gets the event subscription service.</summary>
		/// <value>The subscription.</value>
		ISubscriberService<IWorkspaceEvents> Subscription { get; }

		/// <summary>Gets the filename of the workspace file.</summary>
		/// <value>The name of the workspace file.</value>
		string WorkspaceFile { get; }

		/// <summary>Gets a value indicating whether the current workspace is open.</summary>
		/// <value>true if open, false if not.</value>
		WorkspaceState State { get; }

		/// <summary>Gets the current workspace model.</summary>
		/// <value>The model.</value>
		WorkspaceModel Model { get; }

		/// <summary>Gets the path of the current item that the workspace is selecting.</summary>
		/// <value>The selected path.</value>
		string SelectedPath { get; }

		/// <summary>Gets the model of the current item that the workspace is selecting.</summary>
		/// <value>The item control selected.</value>
		IWorkspaceItem SelectedItem { get; }

		/// <summary>Gets the explorer info.</summary>
		/// <value>Information describing the selected explorer.</value>
		ExplorerInfo SelectedExplorer { get; }

		/// <summary>Queries if the current workspace can be opened.</summary>
		/// <returns>true if open, false if not.</returns>
		bool CanOpen();

		/// <summary>Queries if the specified workspace can be opened.</summary>
		/// <param name="workspaceFile">Full path to the workspace file.</param>
		/// <returns>true if open, false if not.</returns>
		bool CanOpen(string workspaceFile);

		/// <summary>Opens the current workspace.</summary>
		/// <returns><b>true</b> if the workspace was opened otherwise <b>false</b>.</returns>
		bool Open();

		/// <summary>Opens the specified workspace</summary>
		/// <param name="workspaceFile">Full path to the workspace file.</param>
		/// <returns><b>true</b> if the workspace was opened otherwise <b>false</b>.</returns>
		bool Open(string workspaceFile);

		/// <summary>Opens the specified workspace</summary>
		/// <param name="workspaceFile">Full path to the workspace file.</param>
		/// <param name="upgrade"><b>true</b> if the workspace should be upgraded.</param>
		/// <returns><b>true</b> if the workspace was opened otherwise <b>false</b>.</returns>
		bool Open(string workspaceFile, bool upgrade);

		/// <summary>Query if the path can be modified to a new location.</summary>
		/// <param name="oldPath">The old path.</param>
		/// <param name="newPath">The new path.</param>
		/// <returns>true if we can move, false if not.</returns>
		bool CanMove(string oldPath, string newPath);

		/// <summary>Closes this object.</summary>
		/// <returns>true if it succeeds.</returns>
		bool Close();

		/// <summary>Adds an item to the workspace.</summary>
		/// <param name="path">Full path of the file.</param>
		/// <param name="itemType">The item type.</param>
		/// <returns>The workspace item.</returns>
		WorkspaceItemModel AddItem(string path, ItemType itemType);

		/// <summary>Adds a dependent item.</summary>
		/// <param name="parentPath">Full pathname of the parent file.</param>
		/// <param name="path">Full path of the file.</param>
		/// <param name="itemType">The item type.</param>
		/// <returns>The workspace item.</returns>
		WorkspaceItemModel AddDependentItem(string parentPath, string path, ItemType itemType);

		/// <summary>Renames the last workspace.</summary>
		void RenameWorkspace();

		/// <summary>Removes the item described by item.</summary>
		/// <param name="item">The item model.</param>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool RemoveItem(WorkspaceItemModel item);

		/// <summary>Removes the item described by item.</summary>
		/// <param name="item">The item.</param>
		/// <param name="prompt">true to prompt.</param>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool RemoveItem(WorkspaceItemModel item, bool prompt);

		/// <summary>Renames an item.</summary>
		/// <param name="item">The item.</param>
		/// <param name="newPath">Full pathname of the new file.</param>
		void RenameItem(WorkspaceItemModel item, string newPath);

		/// <summary>Moves an item.</summary>
		/// <param name="item">The item.</param>
		/// <param name="newPath">Full pathname of the new file.</param>
		void MoveItem(WorkspaceItemModel item, string newPath);

		/// <summary>Notify this object in this collection.</summary>
		/// <param name="parentPath">Full pathname of the parent file.</param>
		/// <param name="path">Full path of the file.</param>
		void NotifyContainerItemAdded(string parentPath, string path);

		/// <summary>Notify this object in this collection.</summary>
		/// <param name="parentPath">Full pathname of the parent file.</param>
		/// <param name="path">Full pathname of file removed.</param>
		/// <param name="fileInfo">Information describing the file.</param>
		void NotifyContainerItemRemoved(string parentPath, string path, FileInformation fileInfo);

		/// <summary>Notify the current workspace is about to close.</summary>
		void NotifyShuttingDown();
	}
}
