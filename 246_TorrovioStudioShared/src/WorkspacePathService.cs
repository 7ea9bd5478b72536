using System;
using System.IO;
using Torrovio.Core.Shared;
using Torrovio.Shared;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// A name is free when neither a file nor a folder stands at its path: a new file may not take a folder's
    /// name nor the other way round. A new workspace takes a folder of its own, so its folder must be free.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class WorkspacePathService : IWorkspacePathService
    {
        private const string WORKSPACE_EXTENSION = ".torrovioProject";

        private readonly IFileService mFileService;
        private readonly IDirectoryService mDirectoryService;

        public WorkspacePathService(IFileService fileService, IDirectoryService directoryService)
        {
            mFileService = fileService;
            mDirectoryService = directoryService;
        }

        public string GetNewFilePath(string directory, string name)
        {
            return GetNewPath(directory, Path.GetFileNameWithoutExtension(name), Path.GetExtension(name));
        }

        public string GetNewDirectoryPath(string directory, string name)
        {
            return GetNewPath(directory, name, string.Empty);
        }

        public string GetNewWorkspacePath(string directory, string name)
        {
            var folder = GetNewPath(directory, name, string.Empty);
            var workspaceName = Path.GetFileName(folder);

            return Path.Combine(folder, workspaceName + WORKSPACE_EXTENSION);
        }

        private string GetNewPath(string directory, string name, string extension)
        {
            if (string.IsNullOrWhiteSpace(directory))
            {
                throw new ArgumentNullException(nameof(directory));
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            var path = Path.Combine(directory, name + extension);
            for (int i = 1; IsTaken(path); i++)
            {
                path = Path.Combine(directory, name + i + extension);
            }

            return path;
        }

        private bool IsTaken(string path)
        {
            return mFileService.FileExists(path) || mDirectoryService.DirectoryExists(path);
        }
    }
}
