using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Makes a folder of the open workspace: under the name asked for, or that name with the first number that is
    /// free in the directory ("Docs", "Docs1", ...), and adds it to the workspace. Returns the folder's path.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class WorkspaceFolderCreator : IWorkspaceFolderCreator
    {
        private readonly IWorkspacePathService mWorkspacePathService;
        private readonly IDirectoryService mDirectoryService;
        private readonly IWorkspaceService mWorkspaceService;

        public WorkspaceFolderCreator(IWorkspacePathService workspacePathService, IDirectoryService directoryService, IWorkspaceService workspaceService)
        {
            mWorkspacePathService = workspacePathService;
            mDirectoryService = directoryService;
            mWorkspaceService = workspaceService;
        }

        public string CreateFolder(string folderName, string directory)
        {
            var path = mWorkspacePathService.GetNewDirectoryPath(directory, folderName);
            mDirectoryService.CreateDirectory(path);
            if (mWorkspaceService.State == WorkspaceState.Opened)
            {
                mWorkspaceService.AddItem(path, ItemType.Directory);
            }
            return path;
        }
    }
}
