/*
 * Adds new items to the open workspace: a folder, a file made from a template, a new application,
 * an existing or miscellaneous file, or an automation. The selected item can become the item's
 * parent container. CanAddWorkspaceItem decides from the shell state, the selected path, special
 * paths and container capabilities whether a given add is allowed. AddWorkspaceItem works out the
 * target directory and the container from the current selection, maps the add type to a template
 * id, runs the matching dialog and creator service, then opens the result in a designer. Last, it
 * tells the workspace and index services about any container relationship. A cancelled dialog or
 * empty result makes it return false with a null path.
 */
using System;
using System.IO;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Models;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.UI.Windows;
using Torrovio.Studio.ViewModels;
using Torrovio.Studio.Workspace.Models;
using Torrovio.Studio.Workspace.Templates;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Registered as a singleton, so one instance serves every add request; it keeps no per-call
    /// state, only the injected services.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class WorkspaceItemCreator : IWorkspaceItemCreator
    {
        /// <summary>
        /// Used only to resolve IDesignerTabsService at the moment a folder is created, not at
        /// construction.
        /// </summary>
        private readonly IDIProvider mDIProvider;
        private readonly ILogger mLogger;
        private readonly IDialogService mDialogService;
        private readonly IWorkspaceCreator mWorkspaceCreator;
        private readonly IWorkspaceFolderCreator mWorkspaceFolderCreator;
        private readonly INewFileDialogService mNewFileDialogService;
        private readonly INewAutomationDialogService mNewAutomationDialogService;
        private readonly IWorkspaceFileCreator mWorkspaceFileCreator;
        private readonly IWorkspaceExistingItemCreator mWorkspaceExistingItemCreator;
        private readonly IWorkspaceService mWorkspaceService;
        private readonly IDesignerService mDesignerService;
        private readonly ICapabilitiesService mCapabilitiesService;
        private readonly ITemplateService mTemplateService;
        private readonly ITemplateNameService mTemplateNameService;
        private readonly IWorkspaceContainerService mWorkspaceContainerService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly INotificationMessageService mNotificationMessageService;
        private readonly IWorkspaceSpecialPathService mWorkspaceSpecialPathService;
        private readonly IStateChangeService mStateChangeService;

        public WorkspaceItemCreator(
            IDIProvider dIProvider,
            ILogger logger,
            IDialogService dialogService,
            IWorkspaceCreator workspaceCreator,
            IWorkspaceFolderCreator workspaceFolderCreator,
            INewFileDialogService newFileDialogService,
            IWorkspaceFileCreator workspaceFileCreator,
            IWorkspaceExistingItemCreator workspaceExistingItemCreator,
            IWorkspaceService workspaceService,
            IDesignerService designerService,
            ICapabilitiesService capabilitiesService,
            ITemplateService templateService,
            IWorkspaceContainerService workspaceContainerService,
            IWorkspaceIndexService workspaceIndexService,
            INotificationMessageService notificationMessageService,
            IWorkspaceSpecialPathService workspaceSpecialPathService,
            IStateChangeService stateChangeService,
            INewAutomationDialogService newAutomationDialogService,
            ITemplateNameService templateNameService)
        {
            mDIProvider = dIProvider;
            mLogger = logger;
            mDialogService = dialogService;
            mWorkspaceCreator = workspaceCreator;
            mWorkspaceFolderCreator = workspaceFolderCreator;
            mNewFileDialogService = newFileDialogService;
            mWorkspaceFileCreator = workspaceFileCreator;
            mWorkspaceExistingItemCreator = workspaceExistingItemCreator;
            mWorkspaceService = workspaceService;
            mDesignerService = designerService;
            mCapabilitiesService = capabilitiesService;
            mTemplateService = templateService;
            mWorkspaceContainerService = workspaceContainerService;
            mWorkspaceIndexService = workspaceIndexService;
            mNotificationMessageService = notificationMessageService;
            mWorkspaceSpecialPathService = workspaceSpecialPathService;
            mStateChangeService = stateChangeService;
            mNewAutomationDialogService = newAutomationDialogService;
            mTemplateNameService = templateNameService;
        }

        /// <summary>
        /// Checks the rules in a fixed order and returns at the first one that decides. The shell
        /// state comes first, then AlwaysAdd, then the special-path checks on the selected item,
        /// and last the container capabilities.
        /// </summary>
        public bool CanAddWorkspaceItem(AddType addType, AddToContainerType addToContainerType,
            AddToSystemFolderType addToSystemFolderType)
        {
            // Nothing can be added until the shell reports Initialized.
            if (mStateChangeService.State != ShellState.Initialized)
            {
                return false;
            }
            
            var selectedPath = mWorkspaceService.SelectedPath;
            // AlwaysAdd is settled here and never reaches the container checks below.
            if (addToContainerType == AddToContainerType.AlwaysAdd)
            {
                // With nothing selected the item goes to the workspace root, which is always
                // allowed for AlwaysAdd.
                if (string.IsNullOrEmpty(selectedPath))
                {
                    return true;
                }

                // Allowed when the selection is outside any special path. Under a special path it
                // is allowed only if system-folder adds are permitted and that path itself accepts
                // adds.
                return !mWorkspaceSpecialPathService.IsUnderSpecialPath(selectedPath) || 
                    (addToSystemFolderType != AddToSystemFolderType.DoNotAdd && 
                     mWorkspaceSpecialPathService.SupportsAdd(selectedPath));
            }

            // Without a selection there is no container to add to, so only a DoNotAdd request can
            // proceed.
            if (string.IsNullOrEmpty(selectedPath))
            {
                return addToContainerType == AddToContainerType.DoNotAdd;
            }

            if (mWorkspaceService.SelectedItem != null)
            {
                // A DoNotAdd system-folder request is refused on any path that accepts adds, even
                // if that path is not under a special path.
                if (addToSystemFolderType == AddToSystemFolderType.DoNotAdd &&
                    mWorkspaceSpecialPathService.SupportsAdd(mWorkspaceService.SelectedItem.Path))
                {
                    return false;
                }

                // Under a special path that does not accept adds, only AlwaysAdd for system
                // folders gets through.
                if (addToSystemFolderType != AddToSystemFolderType.AlwaysAdd &&
                    mWorkspaceSpecialPathService.IsUnderSpecialPath(mWorkspaceService.SelectedItem.Path) &&
                    !mWorkspaceSpecialPathService.SupportsAdd(mWorkspaceService.SelectedItem.Path))
                {
                    return false;
                }
            }

            // The container is looked up from the selected path, so a file nested inside a
            // container resolves to that container.
            var container = mWorkspaceContainerService.GetContainerFileByPath(selectedPath);
            if (container == null)
            {
                // No container around the selection, so only a plain, non-container add is
                // possible.
                return addToContainerType == AddToContainerType.DoNotAdd;
            }

            // A container that behaves as a folder accepts plain adds but not container-child
            // adds.
            if (mCapabilitiesService.ContainerBehavesAsFolder(container.Path))
            {
                return addToContainerType == AddToContainerType.DoNotAdd;
            }

            if (addToContainerType == AddToContainerType.DoNotAdd)
            {
                return true;
            }

            // The enum member's name is passed as the child-type key. For example, AddType.WinForm
            // is checked as "WinForm" against the container's supported child types.
            return mCapabilitiesService.SupportsContainerChildType(container.Path, addType.ToString());
        }

        /// <summary>
        /// Resolves the target directory and container first, then creates the item, then reports
        /// it to its container. Returns true with the created path on success. It returns false
        /// with path null when a dialog is cancelled or creation gives no path. Failed wizard
        /// template lookup and failed copies throw ApplicationException, and unknown add types
        /// throw ArgumentException.
        /// </summary>
        public bool AddWorkspaceItem(AddType itemType, AddToContainerType addsToContainer, out string path)
        {
            // The default target is the directory holding the workspace file, used when nothing
            // suitable is selected.
            var currentPath = Path.GetDirectoryName(mWorkspaceService.WorkspaceFile);
            FileInformation container = null;
            if (!string.IsNullOrEmpty(mWorkspaceService.SelectedPath))
            {
                // The container and a selection-based target are resolved only when the selected
                // item may be modified; otherwise container stays null and the workspace directory
                // is used.
                if (mCapabilitiesService.SupportsModification(mWorkspaceService.SelectedItem?.Path))
                {
                    container = mWorkspaceContainerService.GetContainerFileByPath(mWorkspaceService.SelectedPath);
                    var selectedContainerBehavesAsFolder = (container != null &&
                                                            mCapabilitiesService.ContainerBehavesAsFolder(
                                                                container.Path));
                    // The selection becomes the target for these cases: it is not in a container,
                    // its container acts like a folder, or the add type is DoNotAdd or AlwaysAdd.
                    // Any other add type into a real container keeps the workspace directory.
                    if (container == null || selectedContainerBehavesAsFolder ||
                        addsToContainer == AddToContainerType.DoNotAdd ||
                        addsToContainer == AddToContainerType.AlwaysAdd)
                    {
                        var selectedFileModel = mWorkspaceIndexService.GetFile(mWorkspaceService.SelectedPath);

                        // A path that is not an indexed file is treated as a folder and used as
                        // is. For an indexed file the target is its directory, e.g. a selected
                        // "C:\ws\Flows\a.xyz" gives "C:\ws\Flows".
                        if (selectedFileModel == null)
                        {
                            currentPath = mWorkspaceService.SelectedPath;
                        }
                        else
                        {
                            currentPath = Path.GetDirectoryName(selectedFileModel.Path);
                        }
                    }
                }
            }

            string templateId = string.Empty;

            // Maps each add type to its template id. Some types also reset the target to the
            // workspace directory, whatever the selection: Container, EnvironmentOverrides,
            // CitrixContext and TestExplorer.
            switch (itemType)
            {
                case AddType.Container:
                    templateId = "2000";
                    currentPath = Path.GetDirectoryName(mWorkspaceService.WorkspaceFile);
                    break;
                case AddType.AssetContainer:
                    templateId = "2500";
                    break;
                case AddType.EnvironmentOverrides:
                    templateId = "8000";
                    currentPath = Path.GetDirectoryName(mWorkspaceService.WorkspaceFile);
                    break;
                case AddType.Automation:
                    templateId = "1000";
                    break;
                case AddType.AutomationSet:
                    templateId = "1050";
                    break;
                case AddType.WinForm:
                    templateId = "4000";
                    break;
                case AddType.AppBar:
                    templateId = "4500";
                    break;
                case AddType.CitrixContext:
                    templateId = "5000";
                    currentPath = Path.GetDirectoryName(mWorkspaceService.WorkspaceFile);
                    break;
                case AddType.Folder:
                case AddType.MiscellaneousFilesFolder:
                    templateId = "500";
                    break;
                case AddType.CSharpCode:
                    templateId = "6000";
                    break;
                case AddType.TestExplorer:
                    templateId = "7000";
                    currentPath = Path.GetDirectoryName(mWorkspaceService.WorkspaceFile);
                    break;
                // These types choose their template or source through their own dialogs further
                // down, so no id is set here.
                case AddType.Application:
                case AddType.ExistingItem:
                case AddType.More:
                    break;
                default:
                    // Throwing here stops an unmapped type before any dialog is shown.
                    throw new ArgumentException($"Unexpected add item type: {itemType}");
            }

            if (itemType == AddType.Folder)
            {
                var model = new NewFileModel() {TemplateId = "500", Name = "Folder", Path = currentPath};

                // The dialog returns the chosen folder name, or null or blank when cancelled.
                var selectedFolder = mDialogService.ShowDialog<NewFileWindow, string>(model);

                path = selectedFolder;

                if (string.IsNullOrWhiteSpace(selectedFolder))
                {
                    path = null;
                    mLogger.LogInformation<WorkspaceItemCreator>(ShellLoggerConsts.SHELL, "Folder creation canceled");
                    return false;
                }
                // Only the name without an extension is kept, and the folder is always created
                // under currentPath, not wherever the dialog's string points.
                var selectedFileName = Path.GetFileNameWithoutExtension(selectedFolder);
                path = mWorkspaceFolderCreator.CreateFolder(selectedFileName, currentPath);

                // Resolved on each call from the DI provider, so the notification follows whether
                // a designer is active at this moment.
                var designerTabsService = mDIProvider.GetInstance<IDesignerTabsService>();

                if(designerTabsService.IsDesignerActive)
                {
                    mNotificationMessageService.ShowNotification("Folder '" + selectedFileName + "' created.");
                }
            }
            else
            {
                switch (itemType)
                {
                    case AddType.Container:
                    case AddType.AssetContainer:
                    case AddType.EnvironmentOverrides:
                    case AddType.TestExplorer:
                        // These types are created straight from their template with no name
                        // prompt; passing null leaves the name to the file creator.
                        path = mWorkspaceFileCreator.CreateFile(templateId, null, currentPath);
                        break;
                    case AddType.Application:
                        // The wizard needs the workspace wizard template, so a missing template is
                        // treated as an error rather than a cancel.
                        var wizardTemplate = mTemplateService.GetWorkspaceWizardTemplate();

                        if (wizardTemplate == null)
                        {
                            throw new ApplicationException("Failed to retrieve wizard project template.");
                        }

                        var result =

                            mDialogService.ShowDialog<NewProjectWindow, ProjectWizardResult>(new object[] { wizardTemplate,
                                NewProjectType.Application, currentPath });
                        // A null result or a blank file name counts as a cancel.
                        if (result == null || string.IsNullOrWhiteSpace(result.FileName))
                        {
                            path = null;
                            return false;
                        }

                        // The wizard's own model and file name decide what gets created;
                        // currentPath only seeds the dialog.
                        path = mWorkspaceCreator.CreateFile(result.Model, result.FileName);
                        break;
                    case AddType.ExistingItem:
                        var fileResultModel = mDialogService.ShowDialog<AddExistingFileWindow, AddExistingFileResult>(currentPath);
                        
                        if (fileResultModel == null)
                        {
                            path = null;
                            return false;
                        }

                        path = mWorkspaceExistingItemCreator.AddExistingFile(currentPath,
                            fileResultModel.ExistingFilePath,
                            fileResultModel.NewName,
                            fileResultModel.GenerateNewId,
                            fileResultModel.IncludeChildFiles);

                        // The dialog was confirmed, so an empty path here means the copy itself
                        // failed, which is raised as an error rather than reported as a cancel.
                        if (string.IsNullOrEmpty(path))
                        {
                            throw new ApplicationException("Failed to copy from '" + fileResultModel.ExistingFilePath + "' to '" + currentPath + "'.");
                        }
                       
                        break;
                    case AddType.MiscellaneousFilesFolder:
                        var fileResult =
                            mDialogService.ShowDialog<AddMiscellaneousFileWindow, AddExistingMiscellaneousFileModel>(currentPath);
                        
                        if (fileResult == null)
                        {
                            path = null;
                            return false;
                        }

                        path = mWorkspaceExistingItemCreator.AddExistingMiscellaneousFile(currentPath,
                            fileResult.ExistingFilePath,
                            fileResult.NewName);

                        // As with existing items, an empty path after a confirmed dialog is a copy
                        // failure.
                        if (string.IsNullOrEmpty(path))
                        {
                            throw new ApplicationException("Failed to copy from '" + fileResult.ExistingFilePath + "' to 'Miscellaneous Files'.");
                        }

                        mNotificationMessageService.ShowNotification("Added '" + Path.GetFileName(path) + "' to Miscellaneous Files.");
                        break;
                    case AddType.More:
                        // The dialog also picks the template, overwriting templateId through the
                        // out parameter; that id is then used for both creation and logging.
                        var selectedFile = mNewFileDialogService.PromptForMoreFiles(currentPath, out templateId);

                        if (string.IsNullOrWhiteSpace(selectedFile))
                        {
                            path = null;
                            return false;
                        }

                        // The returned full path is split, so the file goes to the directory
                        // chosen in the dialog, not to currentPath.
                        path = mWorkspaceFileCreator.CreateFile(templateId, Path.GetFileName(selectedFile),
                            Path.GetDirectoryName(selectedFile));
                        break;
                    case AddType.Automation:
                        // The template name for id "1000" is looked up only to seed the dialog.
                        // Creation uses the TemplateId the dialog returns.
                        var templateName = mTemplateNameService.GetTemplateTargetName("1000");
                        var newAutomationDialog = mNewAutomationDialogService.PromptForNewAutomation(templateName, currentPath, false);

                        // A null dialog result and a blank path are both treated as a cancel.
                        if (newAutomationDialog == null)
                        {
                            path = null;
                            return false;
                        }
                        var fileName = newAutomationDialog.Path;

                        if (string.IsNullOrWhiteSpace(fileName))
                        {
                            path = null;
                            return false;
                        }

                        path = mWorkspaceFileCreator.CreateFile(newAutomationDialog.TemplateId, Path.GetFileName(fileName), Path.GetDirectoryName(fileName));
                        break;
                    default:
                        // Passed to the name prompt as true only for the two listed template ids,
                        // and only when currentPath equals the selected path. That holds when a
                        // non-indexed path was selected, since an indexed file yields its
                        // directory instead.
                        var shouldAllowDefined =
                            (templateId == "1000" ||
                             templateId == "4000") &&
                            currentPath == mWorkspaceService.SelectedPath;
                        var selectedFilePath =
                            mNewFileDialogService.PromptForNewFileName(templateId, currentPath, shouldAllowDefined);

                        if (string.IsNullOrWhiteSpace(selectedFilePath))
                        {
                            path = null;
                            return false;
                        }

                        path = mWorkspaceFileCreator.CreateFile(templateId, Path.GetFileName(selectedFilePath),
                            Path.GetDirectoryName(selectedFilePath));
                        break;
                }

                // Catches creators that return no path. The logged id is the one in effect at that
                // point, including one replaced by the More dialog.
                if (string.IsNullOrEmpty(path))
                {
                    mLogger.LogInformation<WorkspaceItemCreator>(ShellLoggerConsts.SHELL, "New file creation canceled: " + templateId);
                    return false;
                }

                // Only files the capabilities service marks as designer-capable are opened after
                // creation.
                if (mCapabilitiesService.SupportsDesigner(path))
                {
                    mDesignerService.Open(path, true);
                }
            }

            // Container was resolved only when the selection was modifiable. For every type other
            // than DoNotAdd the new item is reported to that container. Folders are reported but are
            // never indexed as container children.
            if (container != null &&
                addsToContainer != AddToContainerType.DoNotAdd)
            {
                mWorkspaceService.NotifyContainerItemAdded(container.Path, path);
                if (itemType != AddType.Folder)
                {
                    if (mCapabilitiesService.SupportsContainerChild(container.Path, path))
                    {
                        mWorkspaceIndexService.NotifyFileChanged(path);
                    }
                }
            }
            else
            {
                // The item was not added into a container. A non-folder item that is itself a file
                // container created inside a host container adopts its siblings.
                switch (itemType)
                {
                    case AddType.Folder:
                    case AddType.MiscellaneousFilesFolder:
                        break;
                    default:
                        // GetItem may return null, which the null-conditional check below treats
                        // as no adoption.
                        var itemModel = mWorkspaceService.Model.GetItem(path);
                        if (itemModel?.ItemType == ItemType.FileContainer && itemModel.Parent.IsHostContainer)
                        {
                            // Every sibling except the new container is reported as its child. For
                            // example, a host holding A and B gives the new container two
                            // notifications.
                            foreach (var item in itemModel.Parent.Items.Where(i =>
                                i != itemModel))
                            {
                                mWorkspaceService.NotifyContainerItemAdded(itemModel.ImmutablePath,
                                    item.ImmutablePath);
                                // A sibling is indexed as a child only if the new container's
                                // capabilities accept it; otherwise it is just reported.
                                if (mCapabilitiesService.SupportsContainerChild(path, item.ImmutablePath))
                                {
                                    mWorkspaceIndexService.NotifyFileChanged(item.ImmutablePath);
                                }
                            }
                        }

                        break;
                }
            }

            return true;
        }
    }
}
