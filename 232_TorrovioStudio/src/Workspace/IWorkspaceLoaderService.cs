using Torrovio.Core.Shared;
using Torrovio.Studio.Workspace.Models;
using System.Collections.Generic;

namespace Torrovio.Studio.Workspace
{
	/// <summary>Represents methods for loading workspace data.</summary>
	public interface IWorkspaceLoaderService
	{
		/// <summary>Gets a model.</summary>
		/// <param name="workspaceFile">Full pathname of the workspace file.</param>
		/// <returns>The model.</returns>
		WorkspaceModel GetModel(string workspaceFile);

		/// <summary>Updates the workspace file described by model.</summary>
		/// <param name="model">The model.</param>
		/// <param name="newWorkspaceFile">The new workspace file.</param>
		void UpdateWorkspaceFile(WorkspaceModel model, string newWorkspaceFile);

		/// <summary>Moves the item.</summary>
		/// <param name="item">The item.</param>
		/// <param name="newParent">The new parent.</param>
		/// <param name="path">Full pathname of the file.</param>
		void MoveItem(WorkspaceItemModel item, IWorkspaceItem newParent, string path);

		/// <summary>Removes the item described by item.</summary>
		/// <param name="item">The item.</param>
		void RemoveItem(WorkspaceItemModel item);

		/// <summary>Renames an item.</summary>
		/// <param name="item">The item.</param>
		/// <param name="newPath">Full pathname of the new file.</param>
		void RenameItem(WorkspaceItemModel item, string newPath);

		/// <summary>Gets the all children described by item.</summary>
		/// <param name="item">The item.</param>
		/// <returns>An enumerator that allows foreach to be used to process all children in this
		/// collection.</returns>
		IEnumerable<WorkspaceItemModel> GetAllChildren(IWorkspaceItem item);
	}
}
