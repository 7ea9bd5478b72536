using Torrovio.Core.Shared;
using Torrovio.Studio.ViewModels;

namespace Torrovio.Studio.Workspace
{
	/// <summary>Represents methods for adding items to the current workspace.</summary>
	public interface IWorkspaceItemCreator
	{
		/// <summary>Query if this object can add an item with the specified add type.</summary>
		/// <param name="addType">Type of the add.</param>
		/// <param name="addToContainerType">add to container type</param>
		/// <param name="addToSystemFolderType">Type of the add to system folder.</param>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool CanAddWorkspaceItem(AddType addType, AddToContainerType addToContainerType, AddToSystemFolderType addToSystemFolderType);

		/// <summary>Adds a workspace item of a specified type.</summary>
		/// <param name="itemType">Type of the item.</param>
		/// <param name="addToContainer">Determines if the workspace item should be added to the
		/// current container.</param>
		/// <param name="path">Full pathname of the file.</param>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool AddWorkspaceItem(AddType itemType, AddToContainerType addToContainer, out string path);
	}
}
