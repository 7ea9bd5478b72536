/*
 * Keeps design components in step with workspace file events. It asks the user to confirm
 * deletions that would break automations depending on a design. It updates a design's Name when
 * its file is added or renamed, and prunes dependency records when files are removed or attached
 * to a container. Every handler is wired to the workspace index service in the constructor, so all
 * work runs only in reaction to that service's events. Removal runs in two phases: the Removing
 * handlers build a message through GetItemRemovingMessage and may cancel, and FileRemoved then
 * drops the component from the dictionary and from its dependents' dependency lists. Renames and
 * additions that rewrite a design file on disk lock the project model cache around the write.
 */
#region Namespace
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
#endregion

namespace Torrovio.Studio.Plugin.Services
{
    /// <summary>
    /// Registered as a singleton in the Studio container, so one instance receives every workspace
    /// event for the session.
    /// </summary>
    [Service(typeof(IWorkspaceMonitor), ServiceType.Singleton, SupportedContainers.Studio)]
    public class WorkspaceMonitor : IWorkspaceMonitor, IStartupInitialization
    {
        #region Constructor
        /// <summary>
        /// Stores the injected services and subscribes the handlers, so events reach this instance
        /// from construction on, whether or not Initialize is called.
        /// </summary>
        public WorkspaceMonitor(IWorkspaceIndexService workspaceIndexService, IMessageService messageService
            , IComponentDictionaryService componentDictionaryService, IComponentInfoService componentInfoService
            , IAutomationDependencyService automationDependencyService, IDesignerIndexService designerIndexService
            , IDesignComponentHelperService designComponentHelperService, IDesignComponentDependenciesService designComponentDependenciesService
            , IFileSupportService fileSupportService, IEnumService enumService, IProjectModelCacheBridge projectModelCacheBridge)
        {
            // Saving the dependencies injected by constructor
            mWorkspaceIndexService = workspaceIndexService;
            mMessageService = messageService;
            mComponentDictionaryService = componentDictionaryService;
            mComponentInfoService = componentInfoService;
            mAutomationDependencyService = automationDependencyService;
            mDesignerIndexService = designerIndexService;
            mDesignComponentHelperService = designComponentHelperService;
            mDesignComponentDependenciesService = designComponentDependenciesService;
            mFileSupportService = fileSupportService;
            mEnumService = enumService;
            mProjectModelCacheBridge = projectModelCacheBridge;

            // Registering to WorkspaceIndexService events
            mWorkspaceIndexService.Closed += WorkspaceIndexService_Closed;
            // FileRemoving and ContainerRemoving are the cancellable hooks that run before a
            // delete; FileRemoved runs afterwards and does its cleanup without asking again.
            mWorkspaceIndexService.FileRemoving += WorkspaceIndexService_FileRemoving;
            mWorkspaceIndexService.ContainerRemoving += WorkspaceIndexService_ContainerRemoving;
            mWorkspaceIndexService.FileRemoved += WorkspaceIndexService_FileRemoved;
            mWorkspaceIndexService.FileRenamed += WorkspaceIndexService_FileRenamed;
            mWorkspaceIndexService.FileAdded += WorkspaceIndexService_FileAdded;
            mWorkspaceIndexService.ContainerFileAdded += WorkspaceIndexService_ContainerFileAdded;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Left empty because the constructor's subscriptions are the whole setup; it exists to
        /// satisfy IStartupInitialization.
        /// </summary>
        public void Initialize()
        {
        }
        #endregion

        #region WorkspaceIndexService event handlers
        /// <summary>
        /// Clean cache.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Information about the event.</param>
        private void WorkspaceIndexService_Closed(object sender, EventArgs e)
        {
            // Empties the component dictionary when the workspace closes.
            mComponentDictionaryService.Clear();
        }

        /// <summary>
        /// Confirms delete if any automation references the selected design item.
        /// Confirms delete if component contains other files.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Information about the event.</param>
        private void WorkspaceIndexService_ContainerRemoving(object sender, Studio.Shared.CancellableContainerEventArgs e)
        {
            // Every file under the container path. The list is used both to count deleted designer
            // files and to leave out dependents that are deleted along with the container.
            IEnumerable<FileInformation> filesToRemove = mWorkspaceIndexService.GetContainerFiles(e.Path);
            IEnumerable<KnownFileType> xmlDesignerFileTypes = mFileSupportService.GetXmlDesignerFileTypes();
            // Count per xml designer file type, which feeds the "will delete" section of the
            // message; two designs of the same xml type map that type to 2.
            Dictionary<KnownFileType, int> deletedFileTypes = new Dictionary<KnownFileType, int>();
            // Dependents outside the container, each held once. They are listed in the warning
            // and, after confirmation, saved and closed.
            List<ComponentIdentity> dependenciesFilesNotRemoved = new List<ComponentIdentity>();

            foreach (FileInformation file in filesToRemove)
            {
                // if the file is a design, add warnings about dependencies
                if (file != null && file.Type == DesignerType.Design)
                {
                    // count all xml designer types
                    KnownFileType fileType = mFileSupportService.GetFileType(file.Path);
                    // Only types returned by GetXmlDesignerFileTypes are counted; other design
                    // files still have their dependents checked below.
                    if (xmlDesignerFileTypes.Contains(fileType))
                    {
                        if (deletedFileTypes.ContainsKey(fileType))
                        {
                            ++deletedFileTypes[fileType];
                        }
                        else
                        {
                            deletedFileTypes.Add(fileType, 1);
                        }
                    }

                    // show warning about deleting automations containing one of the deleted files
                    IEnumerable<ComponentIdentity> dependencies = mAutomationDependencyService.GetDependencies(new ComponentIdentity(file.Id));
                    foreach (ComponentIdentity dependency in dependencies)
                    {
                        // A dependent that is itself inside the container is skipped because it is
                        // deleted too. The Contains test keeps a dependent shared by several
                        // deleted designs from being listed twice.
                        if (!dependenciesFilesNotRemoved.Contains(dependency) && !filesToRemove.Any(c => new ComponentIdentity(c.Id) == dependency))
                        {
                            dependenciesFilesNotRemoved.Add(dependency);
                        }
                    }
                }
            }

            // The container's file or folder name is shown in the message, not a component name.
            GetItemRemovingMessage(dependenciesFilesNotRemoved, deletedFileTypes, Path.GetFileName(e.Path), out string message);
            // The user is always asked here. When there is nothing to warn about, the message is
            // the plain "Are you sure" question; declining sets Cancel and the handler stops.
            e.Cancel = !mMessageService.ShowMessageConfirmation(message);
            if (e.Cancel)
            {
                return;
            }

            // Reached only after confirmation: every open designer of a dependent outside the
            // container is saved and then closed.
            IEnumerable<string> components = dependenciesFilesNotRemoved.Select(d => d.ToString());
            components.ForEach(x => SaveAndCloseItem(x));
        }

        /// <summary>
        /// Confirms delete if any automation references the selected design item.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Information about the event.</param>
        private void WorkspaceIndexService_FileRemoving(object sender, CancellableFileInformationEventArgs e)
        {
            // Non-design files, and removals with Prompt false, pass without a dialog.
            if (e.FileInfo == null || e.FileInfo.Type != DesignerType.Design || !e.Prompt)
            {
                return;
            }

            ComponentIdentity designComponentId = new ComponentIdentity(e.FileInfo.Id);
            IEnumerable<ComponentIdentity> dependencies = mAutomationDependencyService.GetDependencies(designComponentId);
            // Passes an empty file-type count, so the message holds at most the list of dependent
            // automations. Unlike container removal, the design's component name is shown.
            GetItemRemovingMessage(dependencies, new Dictionary<KnownFileType, int>(), mComponentInfoService.GetName(designComponentId), out string message);

            // set cancel to not mMessageService.ShowMessageConfirmation(message)
            e.Cancel = !mMessageService.ShowMessageConfirmation(message);
        }

        /// <summary>
        /// Unregisters the component dictionary entry.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Information about the event.</param>
        private void WorkspaceIndexService_FileRemoved(object sender, FileInformationEventArgs e)
        {
            if (e.FileInfo == null || e.FileInfo.Type != DesignerType.Design)
            {
                return;
            }

            ComponentIdentity id = new ComponentIdentity(e.FileInfo.Id);
            // Runs after the delete was allowed: the component leaves the dictionary, then the
            // deleted id is stripped from each dependent.
            mComponentDictionaryService.RemoveDesignComponent(id);

            IEnumerable<ComponentIdentity> dependencies = mAutomationDependencyService.GetDependencies(id);
            foreach(ComponentIdentity dependency in dependencies)
            {
                // Only dependents currently held in the component dictionary are updated; the
                // others are skipped here.
                if(mComponentDictionaryService.TryGet(dependency, out IDesignComponent dependencyDesignComponent))
                {
                    mDesignComponentDependenciesService.DeleteDependencies(
                        dependencyDesignComponent, new[] { e.FileInfo.Id });
                }
            }
        }

        /// <summary>
        /// Rename the component if the file has been renamed.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Information about the event.</param>
        private void WorkspaceIndexService_FileRenamed(object sender, FileRenamedEventArgs e)
        {
            if (e.FileInfo == null || e.FileInfo.Type != DesignerType.Design)
            {
                return;
            }

            string designId = e.FileInfo.Id;
            
            // Checking if the filename has changed, while ignoring case differences
            // which can happen when merging design changes
            if (Path.GetFileName(e.OldPath).Equals(Path.GetFileName(e.NewPath), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            
            // GetFileNameWithoutExtension drops only the last extension: "Orders.xml" becomes
            // "Orders", while "Orders.design.xml" becomes "Orders.design".
            string filename = Path.GetFileNameWithoutExtension(e.NewPath);

            // if the design is open, change the name in the editor
            if (mDesignerIndexService.IsDesignerOpen(designId))
            {
                // An open designer whose component is not in the dictionary is left without a
                // rename.
                if(!mComponentDictionaryService.TryGet(new ComponentIdentity(designId), out IDesignComponent designComponent))
                {
                    return;
                }
                IUndoEngineService undoEngineService = designComponent.Site?.GetService<IUndoEngineService>(false);
                if (undoEngineService != null)
                {
                    undoEngineService.Enabled = false;      // suspend undo monitor to prevent the designer dirtying by the renaming of the component
                }

                // Sets the Name on the live component through its property descriptor, then saves
                // the designer so the file on disk carries the new name.
                PropertyDescriptor nameProperty = TypeDescriptor.GetProperties(designComponent)["Name"];
                nameProperty.SetValue(designComponent, filename);
                mDesignerIndexService.SaveDesigner(designId);
                if (undoEngineService != null)
                {
                    undoEngineService.Enabled = true;      // resume undo monitor
                }
            }
            else
            {
                // For a closed design the file itself is rewritten. The cache lock is released in
                // finally, even if the write or SetName throws.
                mProjectModelCacheBridge.LockCache();
                try
                {
                    // design is not open, update the name property in the file
                    mDesignComponentHelperService.UpdateDesignComponentName(e.NewPath, filename);
                    mComponentInfoService.SetName(new ComponentIdentity(designId), filename);
                }
                finally
                {
                    mProjectModelCacheBridge.UnlockCache();
                }
            }
        }

        /// <summary>
        /// Updates the Name property of the design file to match the file name
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Information about the event.</param>
        private void WorkspaceIndexService_FileAdded(object sender, FileInformationEventArgs e)
        {
            if (e.FileInfo == null || e.FileInfo.Type != DesignerType.Design)
            {
                return;
            }

            // The two names are compared ignoring case. A file "Orders.xml" whose component is
            // already named "orders" is left unchanged.
            string currentName = mComponentInfoService.GetName(new ComponentIdentity(e.FileInfo.Id));
            string newName = Path.GetFileNameWithoutExtension(e.FileInfo.Path);

            if (newName.Equals(currentName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Only the file rewrite runs inside the cache lock; SetName runs after UnlockCache.
            mProjectModelCacheBridge.LockCache();
            try
            {
                mDesignComponentHelperService.UpdateDesignComponentName(e.FileInfo.Path, newName);
            }
            finally
            {
                mProjectModelCacheBridge.UnlockCache();
            }

            mComponentInfoService.SetName(new ComponentIdentity(e.FileInfo.Id), newName);
        }

        /// Assigns dependencies for the design item when a file is added directly.
        /// This occurs when an asset designer creates a default design file.
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Information about the event.</param>
        private void WorkspaceIndexService_ContainerFileAdded(object sender, ContainerFileEventArgs e)
        {
            // Parent and child must both be indexed and have ids, or nothing is done.
            FileInformation parentFileInfo = mWorkspaceIndexService.GetFile(e.ParentPath);
            FileInformation childFileInfo = mWorkspaceIndexService.GetFile(e.Path);

            if (parentFileInfo == null || string.IsNullOrEmpty(parentFileInfo.Id) ||
                childFileInfo == null || string.IsNullOrEmpty(childFileInfo.Id))
            {
                return;
            }

            if (!mComponentInfoService.IsDesignComponent(new ComponentIdentity(childFileInfo.Id)))
            {
                return;
            }

            // A null result for the child's component ends the handler without adding
            // dependencies.
            IDesignComponent masterComponent = mComponentDictionaryService.GetDesignComponent(new ComponentIdentity(childFileInfo.Id), false);
            if (masterComponent == null)
            {
                return;
            }

            // assign dependencies ONLY if the design being updated is open
            if (!mDesignerIndexService.IsDesignerOpen(childFileInfo.Id))
            {
                return;
            }

            // assign dependencies only for adapters, conditions, processes, etc.
            KnownFileType fileType = mFileSupportService.GetFileType(e.Path);
            // Icf files never get dependencies here. Any other child type whose design is open
            // gets its parent's id added as a dependency.
            if (fileType == KnownFileType.Icf)
            {
                return;
            }

            // Force calculation of dependencies on newly created designer (depends on _xray_ folder)
            mDesignComponentDependenciesService.AddDependencies(masterComponent, new[] { parentFileInfo.Id });
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds the confirmation text from up to two sections and appends "Do you wish to
        /// continue?" when either section is present. For example, one dependent A plus two deleted
        /// files of a type described as T give the dependents list, then "2 Ts", then the question.
        /// When both inputs are empty, the whole text is "Are you sure you want to delete 'name'?".
        /// </summary>
        private void GetItemRemovingMessage(IEnumerable<ComponentIdentity> dependencies, IDictionary<KnownFileType, int> deletedFileTypes, string designCompName, out string message)
        {
            message = string.Empty;

            // design componenet dependencies
            if (dependencies.Any())
            {
                message += "Deleting '" + designCompName + "' may break the following automations: \r\n\r\n";
                foreach (ComponentIdentity dependency in dependencies)
                {
                    message += mComponentInfoService.GetName(dependency) + "\r\n";
                }
            }

            // deleted design files
            if (deletedFileTypes.Any())
            {
                // A blank line separates the sections only when the dependents section is already
                // present.
                message += (string.IsNullOrEmpty(message) ? "" : "\r\n") + "Deleting '" + designCompName + "' will delete: \r\n\r\n";
                foreach (KeyValuePair<KnownFileType, int> deletedFile in deletedFileTypes)
                {
                    int numberDeleted = deletedFile.Value;
                    string fileType = mEnumService.GetDescription(deletedFile.Key);
                    // The "s" is added only for counts above one: a count of 1 gives "1 T" and a
                    // count of 3 gives "3 Ts".
                    message += $"{numberDeleted} {fileType}{(numberDeleted > 1 ? "s" : "")} \r\n";
                }
            }

            if (string.IsNullOrEmpty(message))
            {
                message = "Are you sure you want to delete '" + designCompName + "'?";
            }
            else
            {
                message += "\r\nDo you wish to continue?";
            }
        }

        /// <summary>
        /// Saves and closes the designer of the item with the provided id.
        /// </summary>
        /// <param name="id">The identifier of the item to save and close.</param>
        protected internal void SaveAndCloseItem(string id)
        {
            // Empty ids and designers that are not open are ignored, so calling this for closed
            // items does nothing.
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            if (!mDesignerIndexService.IsDesignerOpen(id))
            {
                return;
            }

            // Saving comes before closing, so pending edits reach the file before the designer
            // goes away.
            mDesignerIndexService.SaveDesigner(id);
            mDesignerIndexService.CloseDesigner(id);
        }
        #endregion

        #region Private Data
        /// <summary>
        /// Every dependency is set once in the constructor and never replaced.
        /// </summary>
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IMessageService mMessageService;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IAutomationDependencyService mAutomationDependencyService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IDesignComponentHelperService mDesignComponentHelperService;
        private readonly IDesignComponentDependenciesService mDesignComponentDependenciesService;
        private readonly IFileSupportService mFileSupportService;
        private readonly IEnumService mEnumService;
        private readonly IProjectModelCacheBridge mProjectModelCacheBridge;
        #endregion
    }
}
