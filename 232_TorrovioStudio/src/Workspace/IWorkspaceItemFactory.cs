using Torrovio.Core.Shared;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
	/// <summary>Represents methods for creating workspace items.</summary>
	public interface IWorkspaceItemFactory
	{
		/// <summary>Creates a workspace item.</summary>
		/// <param name="parent">The parent.</param>
		/// <param name="type">The type.</param>
		/// <param name="path">Full pathname of the file.</param>
		/// <returns>The item.</returns>
		WorkspaceItemModel CreateWorkspaceItem(IWorkspaceItem parent, ItemType type, string path);

		/// <summary>Updates the workspace item described by item.</summary>
		/// <param name="item">The item.</param>
		void UpdateWorkspaceItem(WorkspaceItemModel item);

		/// <summary>Gets a type of the file.</summary>
		/// <param name="path">Full pathname of the file.</param>
		/// <returns>The file type.</returns>
		int GetFileType(string path);
	}
}
