using System;
using System.IO;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// The open workspace: one at a time. Opening closes the one open first; closing asks the subscribers,
    /// any of which may refuse. Items are added, renamed, moved and removed on disk here and in the model
    /// through the loader, and each change is told to the subscribers. The selection is the one the
    /// workspace views report.
    /// </summary>
    [Registration(RegistrationType.Singleton, typeof(IWorkspaceService))]
    public partial class WorkspaceService : IWorkspaceService, IWorkspaceSelectionEvents
    {
        private const string WORKSPACE_EXTENSION = ".torrovioProject";

        private readonly IWorkspaceLoaderService mWorkspaceLoaderService;
        private readonly IWorkspaceMonitorService mWorkspaceMonitorService;
        private readonly IFileService mFileService;
        private readonly IDirectoryService mDirectoryService;
        private readonly IMessageService mMessageService;
        private readonly ILogger mLogger;
        private readonly IDIProvider mDIProvider;
        // Held as object: ExplorerInfo's fields are WPF controls, a field of its type would keep the service
        // from loading where WPF is missing (Mono).
        private object mSelectedExplorer;

        public WorkspaceService(ISubscriberService<IWorkspaceEvents> subscription, ISubscriberService<IWorkspaceSelectionEvents> selectionSubscription,
            IWorkspaceLoaderService workspaceLoaderService, IWorkspaceMonitorService workspaceMonitorService, IFileService fileService, IDirectoryService directoryService,
            IMessageService messageService, ILogger logger, IDIProvider diProvider)
        {
            Subscription = subscription;
            mWorkspaceLoaderService = workspaceLoaderService;
            mWorkspaceMonitorService = workspaceMonitorService;
            mFileService = fileService;
            mDirectoryService = directoryService;
            mMessageService = messageService;
            mLogger = logger;
            mDIProvider = diProvider;
            selectionSubscription.SubscribeEvents(this);
        }

        public ISubscriberService<IWorkspaceEvents> Subscription { get; }

        public string WorkspaceFile { get; private set; }

        public WorkspaceState State { get; private set; }

        public WorkspaceModel Model { get; private set; }

        /// <summary>The selected item's path; empty when nothing or the workspace root is selected.</summary>
        public string SelectedPath => (SelectedItem as WorkspaceItemModel)?.Path ?? string.Empty;

        public IWorkspaceItem SelectedItem { get; private set; }

        public ExplorerInfo SelectedExplorer => (ExplorerInfo)mSelectedExplorer;

        public bool CanOpen()
        {
            return State != WorkspaceState.Opening;
        }

        public bool CanOpen(string workspaceFile)
        {
            return CanOpen() && !string.IsNullOrWhiteSpace(workspaceFile)
                && string.Equals(Path.GetExtension(workspaceFile), WORKSPACE_EXTENSION, StringComparison.OrdinalIgnoreCase)
                && mFileService.FileExists(workspaceFile);
        }

        /// <summary>Asks the user for a workspace file and opens it; false when the user cancels.</summary>
        public bool Open()
        {
            var selectionDialogService = mDIProvider.GetInstance<ISelectionDialogService>();
            var workspaceFile = selectionDialogService.GetFileName("Open project", selectionDialogService.DefaultPath, "*" + WORKSPACE_EXTENSION);

            return !string.IsNullOrEmpty(workspaceFile) && Open(workspaceFile);
        }

        public bool Open(string workspaceFile)
        {
            return Open(workspaceFile, false);
        }

        public bool Open(string workspaceFile, bool upgrade)
        {
            if (!CanOpen(workspaceFile))
            {
                mLogger.LogError<WorkspaceService>(ShellLoggerConsts.SHELL, $"Project '{workspaceFile}' cannot be opened.");
                return false;
            }

            if (State == WorkspaceState.Opened && string.Equals(WorkspaceFile, workspaceFile, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (!Close())
            {
                return false;
            }

            if (upgrade)
            {
                var upgradeHelper = mDIProvider.TryGetInstance<IWorkspaceUpgradeHelper>();
                if (upgradeHelper != null && !upgradeHelper.Upgrade(workspaceFile))
                {
                    mMessageService.ShowError($"Failed to upgrade the project:\r\n\r\n{workspaceFile}");
                    return false;
                }
            }

            State = WorkspaceState.Opening;
            WorkspaceFile = workspaceFile;
            Notify(s => s.NotifyWorkspaceOpening(workspaceFile));

            try
            {
                Model = mWorkspaceLoaderService.GetModel(workspaceFile);
            }
            catch (Exception ex)
            {
                mLogger.LogError<WorkspaceService>(ShellLoggerConsts.SHELL, ex, $"Failed to open project '{workspaceFile}'.");
                mMessageService.ShowError($"Failed to open the project:\r\n\r\n{workspaceFile}\r\n\r\n{ex.Message}");
                State = WorkspaceState.Closed;
                WorkspaceFile = null;
                return false;
            }

            mWorkspaceMonitorService.BeginMonitoring(Model.GetRootPath());
            State = WorkspaceState.Opened;
            Notify(s => s.NotifyWorkspaceOpened(workspaceFile));
            return true;
        }

        public bool CanMove(string oldPath, string newPath)
        {
            if (State != WorkspaceState.Opened || string.IsNullOrEmpty(oldPath) || string.IsNullOrEmpty(newPath))
            {
                return false;
            }

            // Not into its own folder, nor into itself or a folder below it, nor onto a name the folder holds.
            var destination = newPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (string.Equals(Path.GetDirectoryName(oldPath), destination, StringComparison.OrdinalIgnoreCase)
                || string.Equals(oldPath, destination, StringComparison.OrdinalIgnoreCase)
                || destination.StartsWith(oldPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return !Exists(Path.Combine(destination, Path.GetFileName(oldPath)));
        }

        public bool Close()
        {
            if (State == WorkspaceState.Closed)
            {
                return true;
            }

            var workspaceFile = WorkspaceFile;
            // Every subscriber is asked; one refusal keeps the workspace open and all are told.
            if (!Subscription.Subscribers.Select(s => s.NotifyWorkspaceClosing(workspaceFile)).ToList().All(closing => closing))
            {
                Notify(s => s.NotifyWorkspaceClosingCancelled(workspaceFile));
                return false;
            }

            mWorkspaceMonitorService.EndMonitoring();
            Model = null;
            WorkspaceFile = null;
            SelectedItem = null;
            State = WorkspaceState.Closed;
            Notify(s => s.NotifyWorkspaceClosed(workspaceFile));
            return true;
        }

        /// <summary>
        /// Adds the item of a folder or file of the workspace folder to the model (the folders above it too,
        /// where the model lacks them); an item the model holds already is returned as it is.
        /// </summary>
        public WorkspaceItemModel AddItem(string path, ItemType itemType)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (State != WorkspaceState.Opened)
            {
                throw new InvalidOperationException("No project is open.");
            }

            var item = Model.GetItem(path);
            if (item != null)
            {
                return item;
            }

            var root = Model.GetRootPath();
            var directory = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(directory) || !(directory + Path.DirectorySeparatorChar).StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"'{path}' is not in the project folder '{root}'.", nameof(path));
            }

            IWorkspaceItem parent = string.Equals(directory, root, StringComparison.OrdinalIgnoreCase)
                ? Model
                : (IWorkspaceItem)AddItem(directory, ItemType.Directory);

            item = WorkspaceLoaderService.CreateItem(path, itemType);
            parent.AddItem(item);
            Notify(s => s.NotifyWorkspaceItemAdded(path, itemType));
            return item;
        }

        public WorkspaceItemModel AddDependentItem(string parentPath, string path, ItemType itemType)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            var parent = Model?.GetItem(parentPath);
            if (parent == null)
            {
                throw new ArgumentException($"'{parentPath}' is not in the project.", nameof(parentPath));
            }

            var item = parent.Items.FirstOrDefault(i => string.Equals(i.Path, path, StringComparison.OrdinalIgnoreCase));
            if (item != null)
            {
                return item;
            }

            item = WorkspaceLoaderService.CreateItem(path, itemType);
            parent.AddItem(item);
            Notify(s => s.NotifyWorkspaceItemAdded(path, itemType));
            return item;
        }

        /// <summary>Asks the user for the workspace's new name and renames the workspace file.</summary>
        public void RenameWorkspace()
        {
            if (State != WorkspaceState.Opened)
            {
                return;
            }

            string newName = null;
            ShowRenameWorkspaceDialog(ref newName);
            if (string.IsNullOrWhiteSpace(newName))
            {
                return;
            }

            RenameWorkspace(newName);
        }

        public bool RemoveItem(WorkspaceItemModel item)
        {
            return RemoveItem(item, true);
        }

        /// <summary>Deletes the item's folder or file (to the recycle bin) and takes it out of the model.</summary>
        public bool RemoveItem(WorkspaceItemModel item, bool prompt)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (prompt && !mMessageService.ShowMessageConfirmation($"'{item.Name}' will be deleted permanently."))
            {
                return false;
            }

            var path = item.ImmutablePath;
            var deleted = item.IsFile ? mFileService.DeleteFile(path, true) : mDirectoryService.DeleteDirectory(path, true);
            if (!deleted && Exists(path))
            {
                mMessageService.ShowError($"Failed to delete '{path}'.");
                return false;
            }

            mWorkspaceLoaderService.RemoveItem(item);
            Notify(s => s.NotifyWorkspaceItemDeleted(path, item.ImmutableItemType));
            return true;
        }

        /// <summary>
        /// Renames the item's folder or file on disk and in the model. A name another file or folder has
        /// already is refused with a message, and nothing changes.
        /// </summary>
        public void RenameItem(WorkspaceItemModel item, string newPath)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (string.IsNullOrWhiteSpace(newPath))
            {
                throw new ArgumentNullException(nameof(newPath));
            }

            var oldPath = item.ImmutablePath;
            if (MoveOnDisk(item, oldPath, newPath))
            {
                mWorkspaceLoaderService.RenameItem(item, newPath);
                Notify(s => s.NotifyWorkspaceItemRenamed(oldPath, newPath, item.ImmutableItemType));
            }
        }

        /// <summary>Moves the item's folder or file to <paramref name="newPath"/>, under the item of its new folder.</summary>
        public void MoveItem(WorkspaceItemModel item, string newPath)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (string.IsNullOrWhiteSpace(newPath))
            {
                throw new ArgumentNullException(nameof(newPath));
            }

            var directory = Path.GetDirectoryName(newPath);
            IWorkspaceItem newParent = string.Equals(directory, Model.GetRootPath(), StringComparison.OrdinalIgnoreCase)
                ? Model
                : (IWorkspaceItem)Model.GetItem(directory);
            if (newParent == null)
            {
                throw new ArgumentException($"'{directory}' is not in the project.", nameof(newPath));
            }

            var oldPath = item.ImmutablePath;
            if (MoveOnDisk(item, oldPath, newPath))
            {
                mWorkspaceLoaderService.MoveItem(item, newParent, newPath);
                Notify(s => s.NotifyWorkspaceItemRenamed(oldPath, newPath, item.ImmutableItemType));
            }
        }

        /// <summary>The folder that took a container file in becomes its host.</summary>
        public void NotifyContainerItemAdded(string parentPath, string path)
        {
            var parent = Model?.GetItem(parentPath);
            var item = Model?.GetItem(path);
            if (parent != null && item != null)
            {
                parent.SetContainerMetadata(item);
            }
        }

        /// <summary>The folder whose container file went is a plain folder again.</summary>
        public void NotifyContainerItemRemoved(string parentPath, string path, FileInformation fileInfo)
        {
            Model?.GetItem(parentPath)?.ClearContaierMetadata();
        }

        /// <summary>The studio shuts down: the workspace is closed if it is still open.</summary>
        public void NotifyShuttingDown()
        {
            Close();
        }

        public void NotifyWorkspaceSelectionChanged(IWorkspaceItem item)
        {
            SelectedItem = item;
        }

        public void NotifyWorkspaceExplorerChanged(ExplorerInfo explorerInfo)
        {
            mSelectedExplorer = explorerInfo;
        }

        /// <summary>Renames the workspace file to <paramref name="newName"/> in its folder.</summary>
        internal bool RenameWorkspace(string newName)
        {
            var oldWorkspaceFile = WorkspaceFile;
            var newWorkspaceFile = Path.Combine(Path.GetDirectoryName(oldWorkspaceFile), newName + Path.GetExtension(oldWorkspaceFile));
            if (string.Equals(oldWorkspaceFile, newWorkspaceFile, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (Exists(newWorkspaceFile))
            {
                mMessageService.ShowError($"A file named '{Path.GetFileName(newWorkspaceFile)}' already exists.");
                return false;
            }

            if (!mFileService.MoveFile(oldWorkspaceFile, newWorkspaceFile))
            {
                mMessageService.ShowError($"Failed to rename the project to '{newName}'.");
                return false;
            }

            mWorkspaceLoaderService.UpdateWorkspaceFile(Model, newWorkspaceFile);
            WorkspaceFile = newWorkspaceFile;
            Notify(s => s.NotifyWorkspaceRenamed(oldWorkspaceFile, newWorkspaceFile));
            return true;
        }

        /// <summary>Shows the rename window (WorkspaceService.RenameWorkspaceDialog.cs); leaves the name null on cancel.</summary>
        partial void ShowRenameWorkspaceDialog(ref string newName);

        private bool MoveOnDisk(WorkspaceItemModel item, string oldPath, string newPath)
        {
            // A change of case only is the same name on Windows: no other file holds it.
            if (!string.Equals(oldPath, newPath, StringComparison.OrdinalIgnoreCase) && Exists(newPath))
            {
                mMessageService.ShowError($"A file or folder named '{Path.GetFileName(newPath)}' already exists.");
                return false;
            }

            string message = null;
            var moved = item.IsFile
                ? mFileService.MoveFile(oldPath, newPath, false, out message)
                : mDirectoryService.MoveDirectory(oldPath, newPath);
            if (!moved)
            {
                mMessageService.ShowError(string.IsNullOrEmpty(message) ? $"Failed to move '{oldPath}' to '{newPath}'." : message);
            }

            return moved;
        }

        private bool Exists(string path)
        {
            return mFileService.FileExists(path) || mDirectoryService.DirectoryExists(path);
        }

        private void Notify(Action<IWorkspaceEvents> notify)
        {
            foreach (var subscriber in Subscription.Subscribers)
            {
                notify(subscriber);
            }
        }
    }
}
