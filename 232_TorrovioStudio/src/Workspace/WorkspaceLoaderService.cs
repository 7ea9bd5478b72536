using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Builds the workspace model from the workspace file (<see cref="WorkspaceFileInfo"/>) and the folder it
    /// stands in: every folder and file below it that the file's exclude and include patterns let through,
    /// the workspace file itself aside. Moving, renaming and removing change the model only; the workspace
    /// service changes the disk.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class WorkspaceLoaderService : IWorkspaceLoaderService
    {
        private readonly IPersistenceService mPersistenceService;
        private readonly IDirectoryService mDirectoryService;
        private readonly IFileMatcher mFileMatcher;

        public WorkspaceLoaderService(IPersistenceService persistenceService, IDirectoryService directoryService, IFileMatcher fileMatcher)
        {
            mPersistenceService = persistenceService;
            mDirectoryService = directoryService;
            mFileMatcher = fileMatcher;
        }

        public WorkspaceModel GetModel(string workspaceFile)
        {
            if (string.IsNullOrEmpty(workspaceFile))
            {
                throw new ArgumentNullException(nameof(workspaceFile));
            }

            var fileInfo = mPersistenceService.Load<WorkspaceFileInfo>(workspaceFile);
            if (fileInfo == null)
            {
                throw new ApplicationException("Unable to load workspace: '" + workspaceFile + "'");
            }

            var model = new WorkspaceModel { Name = Path.GetFileNameWithoutExtension(workspaceFile), Path = workspaceFile };
            var root = model.GetRootPath();

            // Folders first, parents before children, so that each file finds its folder.
            var directories = mDirectoryService.GetDirectoriesInDirectory(root, "*", true).OrderBy(d => d.Length);
            foreach (var directory in mFileMatcher.GetMatchedFiles(root, directories, fileInfo.ExcludePatterns, fileInfo.IncludePatterns))
            {
                AddItem(model, directory, ItemType.Directory);
            }

            var files = mDirectoryService.GetFiles(root, "*", true)
                .Where(f => !string.Equals(f, workspaceFile, StringComparison.OrdinalIgnoreCase));
            foreach (var file in mFileMatcher.GetMatchedFiles(root, files, fileInfo.ExcludePatterns, fileInfo.IncludePatterns))
            {
                AddItem(model, file, ItemType.File);
            }

            return model;
        }

        public void UpdateWorkspaceFile(WorkspaceModel model, string newWorkspaceFile)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (string.IsNullOrEmpty(newWorkspaceFile))
            {
                throw new ArgumentNullException(nameof(newWorkspaceFile));
            }

            model.Path = newWorkspaceFile;
            model.Name = Path.GetFileNameWithoutExtension(newWorkspaceFile);
        }

        public void MoveItem(WorkspaceItemModel item, IWorkspaceItem newParent, string path)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (newParent == null)
            {
                throw new ArgumentNullException(nameof(newParent));
            }

            RemoveItem(item);
            SetPath(item, path);
            newParent.AddItem(item);
        }

        public void RemoveItem(WorkspaceItemModel item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            item.Parent?.Items.Remove(item);
        }

        public void RenameItem(WorkspaceItemModel item, string newPath)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Taken out and put back so that the parent sorts it under its new name.
            var parent = item.Parent;
            RemoveItem(item);
            SetPath(item, newPath);
            parent?.AddItem(item);
        }

        public IEnumerable<WorkspaceItemModel> GetAllChildren(IWorkspaceItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            foreach (var child in item.Items.ToList())
            {
                yield return child;

                foreach (var descendant in GetAllChildren(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// Adds the item of a folder or file below the workspace folder to the model, under its folder's item
        /// (the model itself for the workspace folder).
        /// </summary>
        private static void AddItem(WorkspaceModel model, string path, ItemType itemType)
        {
            var directory = Path.GetDirectoryName(path);
            IWorkspaceItem parent = string.Equals(directory, model.GetRootPath(), StringComparison.OrdinalIgnoreCase)
                ? model
                : (IWorkspaceItem)model.GetItem(directory);

            parent?.AddItem(CreateItem(path, itemType));
        }

        internal static WorkspaceItemModel CreateItem(string path, ItemType itemType)
        {
            var isDirectory = itemType == ItemType.Directory || itemType == ItemType.DirectoryContainerHost;

            return new WorkspaceItemModel
            {
                Name = Path.GetFileName(path),
                Path = path,
                ItemType = itemType,
                FileType = isDirectory ? WorkspaceConsts.FOLDER_FILE_TYPE : WorkspaceConsts.MISCELLANEOUS_FILE_TYPE,
                ItemTypeDisplayName = isDirectory ? WorkspaceConsts.FOLDER_ITEM_NAME : null,
            };
        }

        /// <summary>
        /// Gives the item its new path and the items below it the paths under it.
        /// </summary>
        private void SetPath(WorkspaceItemModel item, string newPath)
        {
            var oldPath = item.Path;
            foreach (var child in GetAllChildren(item))
            {
                child.Path = newPath + child.Path.Substring(oldPath.Length);
                child.ImmutablePath = null;
            }

            item.Path = newPath;
            item.ImmutablePath = null;
            item.Name = Path.GetFileName(newPath);
        }
    }
}
