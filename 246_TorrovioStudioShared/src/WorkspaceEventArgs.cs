using System;
using System.ComponentModel;
using Torrovio.Core.Shared;
using Torrovio.Shared;

namespace Torrovio.Studio.Shared
{
    public delegate void StateChangeEventHandler(object sender, StateChangeEventArgs e);

    /// <summary>
    /// State of the studio shell, as the state change service sets it.
    /// </summary>
    public enum ShellState
    {
        NoWorkspace,
        Idle,
        // the studio's older name of Idle: the shell is designing, no debugger runs
        Design = Idle,
        Locked,
        DebuggerLaunching,
        DebuggerStarted,
        Closing,
        Unknown,
        OpenDesigner,
        Initialized,
        DesignerUnavailable,
        Debugging,
        Recovery,
        // the user logged out of the studio (the designer shell reports it to RaltaRix designers)
        LoggedOut,
        // the workspace view's names: the project runs under the debugger / the debugger waits for the user's next item
        Running = DebuggerStarted,
        WaitingForUserItemExecution = Debugging,
    }

    public class StateChangeEventArgs : EventArgs
    {
        public StateChangeEventArgs(ShellState originalState, ShellState currentState)
        {
            OriginalState = originalState;
            CurrentState = currentState;
        }

        public ShellState OriginalState { get; }

        public ShellState CurrentState { get; }
    }

    /// <summary>
    /// An event about one workspace file.
    /// </summary>
    public class FileInformationEventArgs : EventArgs
    {
        public FileInformationEventArgs(FileInformation fileInfo)
        {
            FileInfo = fileInfo;
        }

        public FileInformation FileInfo { get; }
    }

    /// <summary>
    /// A workspace file renamed or moved from <see cref="OldPath"/> to <see cref="NewPath"/>.
    /// </summary>
    public class FileRenamedEventArgs : FileInformationEventArgs
    {
        public FileRenamedEventArgs(FileInformation fileInfo, string oldPath, string newPath)
            : base(fileInfo)
        {
            OldPath = oldPath;
            NewPath = newPath;
        }

        public string OldPath { get; }

        public string NewPath { get; }
    }

    public class WorkspaceOpenedEventArgs : EventArgs
    {
        public WorkspaceOpenedEventArgs(string workspaceFile)
        {
            WorkspaceFile = workspaceFile;
        }

        public string WorkspaceFile { get; }
    }

    /// <summary>
    /// The file selected in an explorer; null or empty when the selection was cleared.
    /// </summary>
    public class FileSelectedEventArgs : EventArgs
    {
        public FileSelectedEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }

    /// <summary>
    /// The active designer changed from <see cref="OldFileInfo"/> to <see cref="NewFileInfo"/>; either is null
    /// where no designer was or is active.
    /// </summary>
    public class DesignerChangedFileInformationEventArgs : EventArgs
    {
        public DesignerChangedFileInformationEventArgs(FileInformation newFileInfo, FileInformation oldFileInfo)
        {
            NewFileInfo = newFileInfo;
            OldFileInfo = oldFileInfo;
        }

        public FileInformation NewFileInfo { get; }

        public FileInformation OldFileInfo { get; }
    }

    /// <summary>
    /// A designer closed; <see cref="Saved"/> says whether its changes were saved on closing.
    /// </summary>
    public class DesignerClosedFileInformationEventArgs : FileInformationEventArgs
    {
        public DesignerClosedFileInformationEventArgs(FileInformation fileInfo, bool saved)
            : base(fileInfo)
        {
            Saved = saved;
        }

        public bool Saved { get; }
    }

    /// <summary>
    /// A designer saved, alone or as part of saving all.
    /// </summary>
    public class DesignerSavedFileInformationEventArgs : FileInformationEventArgs
    {
        public DesignerSavedFileInformationEventArgs(FileInformation fileInfo, bool saveAll)
            : base(fileInfo)
        {
            SaveAll = saveAll;
        }

        public bool SaveAll { get; }
    }

    /// <summary>
    /// A designer initialized, with the container its services are resolved from.
    /// </summary>
    public class DesignerInitializedFileInformationEventArgs : FileInformationEventArgs
    {
        public DesignerInitializedFileInformationEventArgs(FileInformation fileInfo, IDIContainer container)
            : base(fileInfo)
        {
            Container = container;
        }

        public IDIContainer Container { get; }
    }

    public class FileDescriptionChangedEventHandlerArgs : EventArgs
    {
        public FileDescriptionChangedEventHandlerArgs(string path, string description)
        {
            Path = path;
            Description = description;
        }

        public string Path { get; }

        public string Description { get; }
    }

    /// <summary>
    /// A container file about to be removed; a handler cancels the removal.
    /// </summary>
    public class CancellableContainerEventArgs : CancelEventArgs
    {
        public CancellableContainerEventArgs(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
