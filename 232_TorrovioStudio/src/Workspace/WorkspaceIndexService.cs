using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// The index of the files of the open workspace that hold a component (the capabilities service reads each
    /// file's id and kind), by path and by id, and the events of the workspace and its files. It follows the
    /// workspace service: when a workspace has opened its files are indexed, and a listener of
    /// <see cref="ContinueOpening"/> may still cancel the open (the workspace is closed again); items added,
    /// renamed and deleted change the index and are told to the listeners.
    /// </summary>
    [Registration(RegistrationType.Singleton, typeof(IWorkspaceIndexService))]
    public class WorkspaceIndexService : IWorkspaceIndexService, IWorkspaceEvents
    {
        private readonly Dictionary<string, FileInformation> mFiles = new Dictionary<string, FileInformation>(StringComparer.OrdinalIgnoreCase);
        private readonly IWorkspaceService mWorkspaceService;
        private readonly IWorkspaceLoaderService mWorkspaceLoaderService;
        private readonly IFileService mFileService;
        private readonly IDIProvider mDIProvider;
        private ICapabilitiesService mCapabilitiesService;
        private bool mOpen;

        public WorkspaceIndexService(ISubscriberService<IWorkspaceEvents> subscription, IWorkspaceService workspaceService,
            IWorkspaceLoaderService workspaceLoaderService, IFileService fileService, IDIProvider diProvider)
        {
            mWorkspaceService = workspaceService;
            mWorkspaceLoaderService = workspaceLoaderService;
            mFileService = fileService;
            mDIProvider = diProvider;
            subscription.SubscribeEvents(this);
        }

        public event EventHandler<WorkspaceOpeningEventArgs> Opening;
        public event CancelEventHandler ContinueOpening;
        public event EventHandler<WorkspaceOpenedEventArgs> Opened;
        public event EventHandler<WorkspaceRenamedEventArgs> Renamed;
        public event EventHandler Closing;
        public event EventHandler Closed;
        public event EventHandler ShuttingDown;

        public event FileInformationEventHandler FileAdded;
        public event CancellableFileInformationEventHandler FileRemoving;
        public event FileInformationEventHandler FileRemoved;
        public event FileRenamedEventHandler FileRenamed;
        public event FileSelectedEventHandler FileSelected;
        public event DependentFileInformationEventHandler DependentFileAdded;
        public event ContainerFileInformationEventHandler ContainerFileAdded;
        public event CancellableContainerEventHandler ContainerRemoving;
        public event EventHandler<WorkspaceItemCanMoveEventArgs> WorkspaceItemCanMove;

        public bool IsOpen() => mOpen;

        public IEnumerable<FileInformation> GetAllFiles() => mFiles.Values.ToList();

        public IEnumerable<FileInformation> GetAllFiles(string path)
        {
            var folder = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return mFiles.Values.Where(f => f.Path.StartsWith(folder, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public FileInformation GetFile(string path)
        {
            return path != null && mFiles.TryGetValue(path, out var file) ? file : null;
        }

        public FileInformation GetFileById(string id) => GetFilesById(id).FirstOrDefault();

        public IEnumerable<FileInformation> GetFilesById(string id)
        {
            return mFiles.Values.Where(f => string.Equals(f.Id, id, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public IEnumerable<FileInformation> GetContainerFiles(string path)
        {
            var item = mWorkspaceService.Model?.GetItem(path);
            return item == null
                ? Enumerable.Empty<FileInformation>()
                : mWorkspaceLoaderService.GetAllChildren(item).Select(i => GetFile(i.Path)).Where(f => f != null).ToList();
        }

        public bool FileExists(string path) => GetFile(path) != null;

        public bool FileExistsById(string id) => GetFileById(id) != null;

        public bool FileNameExists(string path, bool checkDisk = true)
        {
            return FileExists(path) || mWorkspaceService.Model?.GetItem(path) != null
                || (checkDisk && (mFileService.FileExists(path) || Directory.Exists(path)));
        }

        public bool IsFileReadOnly(string path)
        {
            return FileExists(path) && mFileService.FileExists(path) && new FileInfo(path).IsReadOnly;
        }

        public bool RenameFile(string oldPath, string newPath)
        {
            var file = GetFile(oldPath);
            if (file == null)
            {
                return false;
            }

            mFiles.Remove(oldPath);
            file.Path = newPath;
            mFiles[newPath] = file;
            FileRenamed?.Invoke(this, new FileRenamedEventArgs(file, oldPath, newPath));
            return true;
        }

        public void RemoveFile(string path, bool notify = true)
        {
            var file = GetFile(path);
            if (file == null)
            {
                return;
            }

            mFiles.Remove(path);
            if (notify)
            {
                FileRemoved?.Invoke(this, new FileInformationEventArgs(file));
            }
        }

        public void UpdateData(string path, object data, IDIContainer container = null)
        {
            var file = GetFile(path);
            if (file != null)
            {
                file.Data = data;
                file.DesignerContainer = container;
            }
        }

        public void UpdateDataById(string id, object data)
        {
            var file = GetFileById(id);
            if (file != null)
            {
                file.Data = data;
            }
        }

        /// <summary>The file's component may have another id now: it is read again.</summary>
        public void NotifyFileChanged(string path)
        {
            var file = GetFile(path);
            var info = file == null ? null : GetCapabilitiesService().GetFileInfo(path);
            if (info != null)
            {
                file.Id = info.Id;
            }
        }

        public void NotifyFileRemoved(string path) => RemoveFile(path, true);

        public void NotifyFileSelected(string path)
        {
            FileSelected?.Invoke(this, new FileSelectedEventArgs(path));
        }

        public void NotifyUpdateAvailable(IEnumerable<FileUpdateInfo> fileUpdateInfos)
        {
            foreach (var info in fileUpdateInfos ?? Enumerable.Empty<FileUpdateInfo>())
            {
                var item = mWorkspaceService.Model?.GetItem(info.Uri);
                if (item != null)
                {
                    item.UpdateAvailable = info.UpdateAvailable;
                }
            }
        }

        #region IWorkspaceEvents

        public void NotifyWorkspaceOpening(string workspace)
        {
            Opening?.Invoke(this, new WorkspaceOpeningEventArgs(workspace));
        }

        public void NotifyWorkspaceOpened(string workspace)
        {
            mFiles.Clear();
            foreach (var item in mWorkspaceLoaderService.GetAllChildren(mWorkspaceService.Model).Where(i => i.IsFile))
            {
                Add(item.Path);
            }
            mOpen = true;

            var continueOpening = new CancelEventArgs();
            ContinueOpening?.Invoke(this, continueOpening);
            if (continueOpening.Cancel)
            {
                mWorkspaceService.Close();
                return;
            }

            Opened?.Invoke(this, new WorkspaceOpenedEventArgs(workspace));
        }

        public bool NotifyWorkspaceClosing(string workspace)
        {
            Closing?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void NotifyWorkspaceClosingCancelled(string workspace)
        {
        }

        public void NotifyWorkspaceClosed(string workspace)
        {
            mFiles.Clear();
            mOpen = false;
            Closed?.Invoke(this, EventArgs.Empty);
        }

        public void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace)
        {
            Renamed?.Invoke(this, new WorkspaceRenamedEventArgs(oldWorkspace, newWorkspace));
        }

        public void NotifyWorkspaceItemAdded(string path, ItemType type)
        {
            var file = type == ItemType.File || type == ItemType.FileContainer ? Add(path) : null;
            if (file != null)
            {
                FileAdded?.Invoke(this, new FileInformationEventArgs(file));
            }
        }

        public void NotifyWorkspaceItemRenamed(string oldPath, string newPath, ItemType type)
        {
            // a folder takes the files below it along
            var renamed = FileExists(oldPath) ? new[] { oldPath } : GetAllFiles(oldPath).Select(f => f.Path).ToArray();
            foreach (var path in renamed)
            {
                RenameFile(path, newPath + path.Substring(oldPath.Length));
            }
        }

        public void NotifyWorkspaceItemDeleted(string path, ItemType type)
        {
            var removed = FileExists(path) ? new[] { path } : GetAllFiles(path).Select(f => f.Path).ToArray();
            foreach (var file in removed)
            {
                RemoveFile(file, true);
            }
        }

        #endregion

        /// <summary>Indexes the file when it holds a component; null when it holds none.</summary>
        private FileInformation Add(string path)
        {
            var file = GetCapabilitiesService().GetFileInfo(path);
            if (file != null)
            {
                mFiles[path] = file;
            }
            return file;
        }

        /// <summary>Resolved on first use, as the capabilities service resolves the index.</summary>
        private ICapabilitiesService GetCapabilitiesService()
        {
            return mCapabilitiesService ??= mDIProvider.GetInstance<ICapabilitiesService>();
        }
    }
}
