using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Index of the files of the open workspace, by path and by component id, and the events of the
    /// workspace and its files.
    /// </summary>
    public interface IWorkspaceIndexService
    {
        event EventHandler<WorkspaceOpeningEventArgs> Opening;
        event CancelEventHandler ContinueOpening;
        event EventHandler<WorkspaceOpenedEventArgs> Opened;
        event EventHandler<WorkspaceRenamedEventArgs> Renamed;
        event EventHandler Closing;
        event EventHandler Closed;
        event EventHandler ShuttingDown;

        event FileInformationEventHandler FileAdded;
        event CancellableFileInformationEventHandler FileRemoving;
        event FileInformationEventHandler FileRemoved;
        event FileRenamedEventHandler FileRenamed;
        event FileSelectedEventHandler FileSelected;
        event DependentFileInformationEventHandler DependentFileAdded;
        event ContainerFileInformationEventHandler ContainerFileAdded;
        event CancellableContainerEventHandler ContainerRemoving;
        event EventHandler<WorkspaceItemCanMoveEventArgs> WorkspaceItemCanMove;

        bool IsOpen();

        IEnumerable<FileInformation> GetAllFiles();

        /// <summary>
        /// The files under a folder of the workspace.
        /// </summary>
        IEnumerable<FileInformation> GetAllFiles(string path);

        FileInformation GetFile(string path);

        FileInformation GetFileById(string id);

        IEnumerable<FileInformation> GetFilesById(string id);

        /// <summary>
        /// The files a container file holds.
        /// </summary>
        IEnumerable<FileInformation> GetContainerFiles(string path);

        bool FileExists(string path);

        bool FileExistsById(string id);

        bool FileNameExists(string path, bool checkDisk = true);

        bool IsFileReadOnly(string path);

        bool RenameFile(string oldPath, string newPath);

        void RemoveFile(string path, bool notify = true);

        void UpdateData(string path, object data, IDIContainer container = null);

        void UpdateDataById(string id, object data);

        void NotifyFileChanged(string path);

        void NotifyFileRemoved(string path);

        void NotifyFileSelected(string path);

        void NotifyUpdateAvailable(IEnumerable<FileUpdateInfo> fileUpdateInfos);
    }
}
