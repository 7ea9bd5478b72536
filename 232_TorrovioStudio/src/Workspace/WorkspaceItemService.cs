using Torrovio.Core.Shared;
using Torrovio.Studio.ViewModels;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// The Add commands of the menu and the project explorer: an item is added through the workspace item creator
    /// when the creator allows that kind of item where the selection stands; adding is possible while a workspace is open.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class WorkspaceItemService : IWorkspaceItemService
    {
        private readonly IWorkspaceItemCreator mWorkspaceItemCreator;
        private readonly IWorkspaceService mWorkspaceService;

        public WorkspaceItemService(IWorkspaceItemCreator workspaceItemCreator, IWorkspaceService workspaceService)
        {
            mWorkspaceItemCreator = workspaceItemCreator;
            mWorkspaceService = workspaceService;
        }

        public bool AddWorkspaceItem(AddType addType, AddToContainerType addToContainer, AddToSystemFolderType addToSystemFolderType)
        {
            if (!mWorkspaceItemCreator.CanAddWorkspaceItem(addType, addToContainer, addToSystemFolderType))
            {
                return false;
            }

            return mWorkspaceItemCreator.AddWorkspaceItem(addType, addToContainer, out _);
        }

        public bool CanAddWorkspaceItem()
        {
            return mWorkspaceService.State == WorkspaceState.Opened;
        }
    }
}
