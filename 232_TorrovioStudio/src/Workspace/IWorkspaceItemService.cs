using Torrovio.Core.Shared;
using Torrovio.Studio.ViewModels;

namespace Torrovio.Studio.Workspace
{
	/// <summary>Represents the workspace item service.</summary>
	public interface IWorkspaceItemService
	{
		/// <summary>Adds a workspace item of a specified type.</summary>
		/// <param name="addType">Type of the add.</param>
		/// <param name="addToContainer">Determines if the workspace item should be added to the
		/// current container.</param>
		/// <param name="addToSystemFolderType">Type of the add to system folder.</param>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool AddWorkspaceItem(AddType addType, AddToContainerType addToContainer, AddToSystemFolderType addToSystemFolderType);

		/// <summary>Query if this object can add an item using the selected item</summary>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool CanAddWorkspaceItem();
	}
}
