using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torrovio.Studio.Shared;

namespace Torrovio.Core.Shared
{
    public delegate void SaveAllFileInformationEventHandler(object sender, SaveAllFileInformationEventArgs e);

    /// <summary>
    /// A file event that a handler can cancel; <see cref="Prompt"/> says whether the user is to be asked.
    /// </summary>
    public class CancellableFileInformationEventArgs : FileInformationEventArgs
    {
        public CancellableFileInformationEventArgs(FileInformation fileInfo, bool prompt)
            : base(fileInfo)
        {
            Prompt = prompt;
        }

        public bool Prompt { get; set; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// A file added under a parent file.
    /// </summary>
    public class DependentFileInformationEventArgs : EventArgs
    {
        public DependentFileInformationEventArgs(FileInformation parentFileInfo, string path)
        {
            ParentFileInfo = parentFileInfo;
            Path = path;
        }

        public FileInformation ParentFileInfo { get; }

        public string Path { get; }
    }

    public class AssetEventArgs : EventArgs
    {
        public AssetEventArgs(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    /// <summary>
    /// An asset about to be added or replaced; <see cref="Version"/> is the incoming one.
    /// </summary>
    public class CancellableAssetEventArgs : AssetEventArgs
    {
        public CancellableAssetEventArgs(string path, string version)
            : base(path)
        {
            Version = version;
        }

        public string Version { get; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// A file added to a container file.
    /// </summary>
    public class ContainerFileEventArgs : EventArgs
    {
        public ContainerFileEventArgs(string parentPath, string path)
        {
            ParentPath = parentPath;
            Path = path;
        }

        public string ParentPath { get; }

        public string Path { get; }
    }

    public class LockChangedEventArgs : EventArgs
    {
        public LockChangedEventArgs(bool isLocked)
        {
            IsLocked = isLocked;
        }

        public bool IsLocked { get; }
    }

    /// <summary>
    /// The files that were dirty when all designers were saved.
    /// </summary>
    public class SaveAllFileInformationEventArgs : EventArgs
    {
        public SaveAllFileInformationEventArgs(IEnumerable<FileInformation> files)
        {
            Files = files;
        }

        public IEnumerable<FileInformation> Files { get; }
    }

    /// <summary>
    /// A workspace item about to move from <see cref="OldPath"/> to <see cref="NewPath"/>; a handler cancels a
    /// move it does not allow.
    /// </summary>
    public class WorkspaceItemCanMoveEventArgs : CancelEventArgs
    {
        public WorkspaceItemCanMoveEventArgs(string oldPath, string newPath)
        {
            OldPath = oldPath;
            NewPath = newPath;
        }

        public string OldPath { get; }

        public string NewPath { get; }
    }

    public class WorkspaceOpeningEventArgs : EventArgs
    {
        public WorkspaceOpeningEventArgs(string workspaceFile)
        {
            WorkspaceFile = workspaceFile;
        }

        public string WorkspaceFile { get; }
    }

    public class WorkspaceRenamedEventArgs : EventArgs
    {
        public WorkspaceRenamedEventArgs(string oldPath, string newPath)
        {
            OldPath = oldPath;
            NewPath = newPath;
        }

        public string OldPath { get; }

        public string NewPath { get; }
    }
}
