/*
 * Contract for checking and performing the add of a new workspace item; AddWorkspaceItem hands
 * back a path through its out parameter.
 */
using Torrovio.Studio.ViewModels;

namespace Torrovio.Studio.Workspace
{
    public interface IWorkspaceItemCreator
    {
        bool CanAddWorkspaceItem(AddType addType, AddToContainerType addToContainerType, AddToSystemFolderType addToSystemFolderType);

        bool AddWorkspaceItem(AddType itemType, AddToContainerType addsToContainer, out string path);
    }
}
