/*
 * Keeps the display list of designers open in the current workspace and tracks which entry is
 * selected. The list is headed by a file-less 'Project' entry that stands for the project itself.
 * The constructor subscribes to workspace, designer and component-rename events. Most of these
 * rebuild the whole list through PopulateOpenDesigners, while a closed designer or a cleared
 * active designer edits the list or selection in place. Each rebuild raises OpenDesignersChanged
 * and then, through the SelectedDesigner setter, ActiveDesignerChanged. Dispose removes every
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Autopilot.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Design.Services;
using Torrovio.Studio.Shared;
using Torrovio.RaltaRix.Design;
using RaltaRix.Design;


namespace Torrovio.Autopilot.Design.Services
{
    [Service(typeof(IOpenDesignersService), ServiceType.SolutionSpecific)]
    public class OpenDesignersService : IOpenDesignersService, IDisposable
    {
        /// <summary>
        /// Not readonly because Dispose sets it to null after unsubscribing, as it does for the
        /// workspace and component-change fields.
        /// </summary>
        private IDesignerIndexService mDesignerIndexService;
        private readonly IScriptProvider mScriptProvider;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IStudioScopedAutomationHelper mScopedAutomationHelper;
        private readonly IFileSupportService mFileSupportService;
        private IWorkspaceIndexService mWorkspaceIndexService;
        private IGlobalComponentChangeService mGlobalComponentChangeService;
        /// <summary>
        /// Null until the first build. It stays null while no workspace is open, because
        /// PopulateOpenDesigners returns before creating it.
        /// </summary>
        private List<OpenDesignerModel> mDesigners;
        private OpenDesignerModel mSelectedDesigner;
        /// <summary>
        /// Display name of the first entry. That entry is recognised everywhere by a null FileInfo
        /// together with this name.
        /// </summary>
        private const string PROJECT = "Project";

        public event EventHandler ActiveDesignerChanged;
        public event EventHandler OpenDesignersChanged;

        public OpenDesignersService(IDesignerIndexService designerIndexService,
                                    IScriptProvider scriptProvider,
                                    IComponentInfoService componentInfoService,
                                    IStudioScopedAutomationHelper scopedAutomationHelper,
                                    IFileSupportService fileSupportService,
                                    IWorkspaceIndexService workspaceIndexService,
                                    IGlobalComponentChangeService globalComponentChangeService)

        {
            mDesignerIndexService = designerIndexService;
            mScriptProvider = scriptProvider;
            mComponentInfoService = componentInfoService;
            mScopedAutomationHelper = scopedAutomationHelper;
            mFileSupportService = fileSupportService;
            mWorkspaceIndexService = workspaceIndexService;
            mGlobalComponentChangeService = globalComponentChangeService;

            mWorkspaceIndexService.Opened += WorkspaceIndexService_Opened;
            mWorkspaceIndexService.Closed += WorkspaceIndexService_Closed;
            mWorkspaceIndexService.FileRenamed += WorkspaceIndexService_FileRenamed;
            mWorkspaceIndexService.FileRemoved += WorkspaceIndexService_FileRemoved;

            mDesignerIndexService.DesignerOpened += DesignerIndexService_DesignerOpened;
            mDesignerIndexService.DesignerClosed += DesignerIndexService_DesignerClosed;
            mDesignerIndexService.ActiveDesignerChanged += DesignerIndexService_ActiveDesignerChanged;

            mGlobalComponentChangeService.ComponentRename += GlobalComponentChangeService_ComponentRename;
        }

        /// <summary>
        /// Each service's handlers are detached only while its field is still set, and the field is
        /// then cleared, so a second Dispose call skips them.
        /// </summary>
        public void Dispose()
        {
            mDesigners = null;

            if (mWorkspaceIndexService != null)
            {
                mWorkspaceIndexService.Opened -= WorkspaceIndexService_Opened;
                mWorkspaceIndexService.Closed -= WorkspaceIndexService_Closed;
                mWorkspaceIndexService.FileRenamed -= WorkspaceIndexService_FileRenamed;
                mWorkspaceIndexService.FileRemoved -= WorkspaceIndexService_FileRemoved;
                mWorkspaceIndexService = null;
            }

            if (mDesignerIndexService != null)
            {
                mDesignerIndexService.DesignerOpened -= DesignerIndexService_DesignerOpened;
                mDesignerIndexService.DesignerClosed -= DesignerIndexService_DesignerClosed;
                mDesignerIndexService.ActiveDesignerChanged -= DesignerIndexService_ActiveDesignerChanged;
                mDesignerIndexService = null;
            }

            if (mGlobalComponentChangeService != null)
            {
                mGlobalComponentChangeService.ComponentRename -= GlobalComponentChangeService_ComponentRename;
                mGlobalComponentChangeService = null;
            }
        }

        /// <summary>
        /// Builds the list lazily on first read. If no workspace is open the build is skipped and
        /// null is returned.
        /// </summary>
        public IEnumerable<OpenDesignerModel> Designers
        {
            get
            {
                if (mDesigners == null)
                {
                    PopulateOpenDesigners();
                }

                return mDesigners;
            }
        }

        public OpenDesignerModel SelectedDesigner
        {
            get { return mSelectedDesigner; }
            // Raises ActiveDesignerChanged on every assignment, even when the value is unchanged,
            // so every rebuild notifies listeners.
            private set
            {
                mSelectedDesigner = value;
                ActiveDesignerChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #region DesignerIndexService EventHandlers
        private void WorkspaceIndexService_Opened(object sender, WorkspaceOpenedEventArgs e)
        {
            PopulateOpenDesigners();
        }

        private void WorkspaceIndexService_FileRenamed(object sender, FileRenamedEventArgs e)
        {
            PopulateOpenDesigners();
        }

        private void WorkspaceIndexService_FileRemoved(object sender, FileInformationEventArgs e)
        {
            PopulateOpenDesigners();
        }

        /// <summary>
        /// Empties the existing list instead of dropping it, then clears the selection, which also
        /// raises ActiveDesignerChanged.
        /// </summary>
        private void WorkspaceIndexService_Closed(object sender, EventArgs e)
        {
            mDesigners?.Clear();
            SelectedDesigner = null;
        }

        private void DesignerIndexService_DesignerOpened(object sender, FileInformationEventArgs e)
        {
            if (e.FileInfo is null)
            {
                return;
            }

            PopulateOpenDesigners();
        }

        /// <summary>
        /// Removes the entry whose file path matches ignoring case, without a full rebuild. If only
        /// the Project entry is left afterwards, it becomes selected; otherwise the selection is
        /// left to the active-designer event.
        /// </summary>
        private void DesignerIndexService_DesignerClosed(object sender, DesignerClosedFileInformationEventArgs e)
        {
            FileInformation fileInformation = e.FileInfo;
            if (fileInformation == null)
            {
                return;
            }

            OpenDesignerModel closedDesigner = mDesigners?.FirstOrDefault(p => p.FileInfo != null && string.Equals(p.FileInfo.Path, fileInformation.Path, StringComparison.OrdinalIgnoreCase));

            if (closedDesigner != null)
            {
                mDesigners.Remove(closedDesigner);
                OpenDesignersChanged?.Invoke(this, EventArgs.Empty);

                if (mDesigners.Count == 1 && mDesigners[0].FileInfo == null && mDesigners[0].DisplayName == PROJECT)
                {
                    SelectedDesigner = mDesigners[0];
                }
            }
        }

        /// <summary>
        /// A null new file means no designer is active. In that case the Project entry is selected
        /// while a workspace is open, and nothing changes when none is. Any other change triggers a
        /// full rebuild, which also picks the new selection.
        /// </summary>
        private void DesignerIndexService_ActiveDesignerChanged(object sender, DesignerChangedFileInformationEventArgs e)
        {
            if (e.NewFileInfo is null)
            {
                if (!mWorkspaceIndexService.IsOpen())
                {
                    return;
                }

                SelectedDesigner = mDesigners?.FirstOrDefault(p => p.FileInfo == null && p.DisplayName == PROJECT);
                return;
            }

            PopulateOpenDesigners();
        }
        #endregion

        private void GlobalComponentChangeService_ComponentRename(object sender, ComponentRenameEventArgs e)
        {
            PopulateOpenDesigners();
        }

        /// <summary>
        /// Rebuilds from scratch: Project comes first, then the open designers in reverse of the
        /// order the index returns them. For open designers [A, B, C] the list becomes [Project, C,
        /// B, A]. The list event fires before the selection is set, so listeners already see the
        /// new items.
        /// </summary>
        private void PopulateOpenDesigners()
        {
            if (!mWorkspaceIndexService.IsOpen())
            {
                return;
            }

            if (mDesigners == null)
            {
                mDesigners = new List<OpenDesignerModel>();
            }
            mDesigners.Clear();

            mDesigners.Add(new OpenDesignerModel(PROJECT, null));

            var openDesigners = mDesignerIndexService.GetOpenDesigners().Reverse();
            foreach (FileInformation item in openDesigners)
            {
                OpenDesignerModel designerModel = CreateDesignerItemModel(item);
                mDesigners.Add(designerModel);
            }

            OpenDesignersChanged?.Invoke(this, EventArgs.Empty);
            SelectedDesigner = GetActiveDesignerItem();
        }

        private OpenDesignerModel CreateDesignerItemModel(FileInformation item)
        {
            // Adapter-function files are labelled with the component name found through their
            // script id. Every other file uses the scope-qualified name of its Id.
            bool isFunction = mFileSupportService.GetFileType(item.Path) == KnownFileType.AdapterFunctions;

            if (isFunction)
            {
                string name = mComponentInfoService.GetName(new ComponentIdentity(mScriptProvider.GetScriptId(item.Path)));
                return new OpenDesignerModel(name, item);
            }
            else
            {
                return new OpenDesignerModel(mScopedAutomationHelper.GetScopeQualifiedName(item.Id), item);
            }
        }

        /// <summary>
        /// Returns the Project entry when no designer is active. Otherwise it returns the entry
        /// with the same path ignoring case, or null if the active designer is not in the list.
        /// </summary>
        private OpenDesignerModel GetActiveDesignerItem()
        {
            FileInformation activeDesignerInfo = mDesignerIndexService.GetActiveDesigner();
            if (activeDesignerInfo is null)
            {
                return mDesigners.FirstOrDefault(p => p.FileInfo == null && p.DisplayName == PROJECT);
            }

            return mDesigners.FirstOrDefault(p => p.FileInfo != null && string.Equals(p.FileInfo.Path, activeDesignerInfo.Path, StringComparison.OrdinalIgnoreCase));
        }
    }
}
