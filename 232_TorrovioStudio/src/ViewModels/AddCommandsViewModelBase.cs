/*
 * Backs a tab of add and deploy commands by exposing WPF Visibility values and label text that
 * decide which entries show for the current workspace selection, and by routing Open, Delete,
 * Rename and DeployAsset through ICommandInvoker. The constructor subscribes to workspace events,
 * reads three file extensions from the capabilities service and computes two flags that look at
 * every indexed workspace file. Setting SelectedFile recomputes a third flag that looks only at
 * the selection, then raises change notifications for the visibility and text properties.
 * Workspace events refresh commands or visibility, and an added file recomputes only the flag
 * whose extension it matches. Closing the workspace unsubscribes and drops the workspace service
 * and the selection subscription, so getters that read them through ?. then return null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Shared.Extensions;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.ViewModels
{
    public abstract class AddCommandsViewModelBase : TabViewModelBase, IWorkspaceEvents, ICommandInvoker
    {
        protected internal IWorkspaceItemCreator mWorkspaceItemCreator;
        protected internal ICapabilitiesService mCapabilitiesService;
        protected internal IWorkspaceService mWorkspaceService;
        protected internal IWorkspaceContainerService mWorkspaceContainerService;
        protected internal IWorkspaceIndexService mWorkspaceIndexService;
        protected internal IStateChangeService mStateChangeService;
        protected internal IWorkspaceCommandService mWorkspaceCommandService;
        protected internal IDeploymentService mDeploymentService;
        protected internal readonly ITemplateService mTemplateService;
        private readonly IWorkspaceItemService mWorkspaceItemService;
        private readonly ICommandManagerService mCommandManagerService;
        private WorkspaceItemModel mSelectedFile;

        /// <summary>
        /// These three are read once in the constructor. NotifyWorkspaceItemAdded and the
        /// Update*Availability methods compare file extensions against them, ignoring case.
        /// </summary>
        protected internal string mGlobalsExtension;
        protected internal string mAssetGlobalsExtension;
        protected internal string mEnvironmentExtension;

        /// <summary>
        /// Listeners here are told of each SelectedFile change. The field is set to null when the
        /// workspace closes, and the setter's ?. means later selections then notify no one.
        /// </summary>
        protected internal ISubscriberService<IWorkspaceSelectionEvents> mSubscription;

        #region Constructors

        /// <summary>
        /// Leaves every service and extension null. Getters that test for a null service, such as
        /// AddVisibility and OthersVisibility, then report Visible.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected AddCommandsViewModelBase()
        {
        }

        protected AddCommandsViewModelBase(
            IDIContainer diContainer,
            ICommandFactory commandFactory,
            IWorkspaceItemCreator workspaceItemCreator,
            ICapabilitiesService capabilitiesService,
            IWorkspaceService workspaceService,
            IWorkspaceContainerService workspaceContainerService,
            IWorkspaceIndexService workspaceIndexService,
            IStateChangeService stateChangeService,
            IWorkspaceCommandService workspaceCommandService,
            IDeploymentService deploymentService,
            ITemplateService templateService,
            ISubscriberService<IWorkspaceSelectionEvents> subscription,
            IWorkspaceItemService workspaceItemService,
            ICommandManagerService commandManagerService)
            : base(diContainer)
        {

            mWorkspaceItemCreator = workspaceItemCreator;
            mCapabilitiesService = capabilitiesService;
            mWorkspaceService = workspaceService;
            mWorkspaceContainerService = workspaceContainerService;
            mWorkspaceIndexService = workspaceIndexService;
            mStateChangeService = stateChangeService;
            mWorkspaceCommandService = workspaceCommandService;
            mDeploymentService = deploymentService;
            mTemplateService = templateService;
            mSubscription = subscription;
            mWorkspaceItemService = workspaceItemService;
            mCommandManagerService = commandManagerService;

            // Execution goes to AddExecute, which needs a three-element argument array.
            // AddCanExecute decides enablement from the workspace item service alone.
            AddCommand = commandFactory.CreateCommand(AddExecute, AddCanExecute);

            // This subscription lets the NotifyWorkspace* methods below receive events.
            // NotifyWorkspaceClosed is the only place that removes it.
            mWorkspaceService.Subscription.SubscribeEvents(this);
            mGlobalsExtension = mCapabilitiesService.GetSharedDesignerExtension();
            mAssetGlobalsExtension = mCapabilitiesService.GetLocalDesignerExtension();
            mEnvironmentExtension = mCapabilitiesService.GetEnvironmentExtension();

            // This must run after the extensions are read, because both updates compare indexed
            // file extensions against mGlobalsExtension and mEnvironmentExtension.
            UpdateGlobalContainerAvailability();
            UpdateEnvironmentOverridesAvailability();
        }

        #endregion

        #region Properties

        public ICommand AddCommand { get; private set; }

        /// <summary>
        /// Open, Delete and Rename defer to the workspace command service. DeployAsset reuses
        /// DeployAssetVisibility, so it is supported exactly when its button would show. Every
        /// other CommandType returns false.
        /// </summary>
        public bool IsCommandSupported(CommandType command)
        {
            switch (command)
            {
                case CommandType.Open:
                    return mWorkspaceCommandService.CanOpen();
                case CommandType.Delete:
                    return mWorkspaceCommandService.CanDelete();
                case CommandType.Rename:
                    return mWorkspaceCommandService.CanRename();
                case CommandType.DeployAsset:
                    return DeployAssetVisibility == Visibility.Visible;
            }

            return false;
        }

        /// <summary>
        /// No support check is made here. DeployAsset reads SelectedFile.Info.Id, so it needs a
        /// selection that has Info, which DeployAssetVisibility being Visible ensures. Unlisted
        /// command types do nothing.
        /// </summary>
        public void InvokeCommand(CommandType command)
        {
            switch (command)
            {
                case CommandType.Open:
                    mWorkspaceCommandService.Open();
                    break;
                case CommandType.Delete:
                    mWorkspaceCommandService.Delete();
                    break;
                case CommandType.Rename:
                    mWorkspaceCommandService.Rename();
                    break;
                case CommandType.DeployAsset:
                    mDeploymentService.DeployAsset(SelectedFile.Info.Id);
                    break;
            }
        }

        /// <summary>
        /// Falls back to the workspace file when nothing is selected. After NotifyWorkspaceClosed
        /// clears the workspace service, the fallback yields null.
        /// </summary>
        public string SelectedFilePath
        {
            get
            {
                if (SelectedFile != null)
                {
                    return SelectedFile.Path;
                }

                return mWorkspaceService?.WorkspaceFile;
            }
        }

        /// <summary>
        /// Collapsed when a selection exists and the capabilities service says its path cannot be
        /// modified. Because of ?. and == false, a null capabilities service does not collapse it.
        /// Otherwise it is Visible when there is no item creator or the creator allows an
        /// Automation item added into a container.
        /// </summary>
        public Visibility AddApplicationMethodVisibility
        {
            get
            {
                if (mSelectedFile != null && mCapabilitiesService?.SupportsModification(SelectedFile.Path) == false)
                {
                    return Visibility.Collapsed;
                }

                return mWorkspaceItemCreator == null
                    || mWorkspaceItemCreator.CanAddWorkspaceItem(AddType.Automation, AddToContainerType.Add, AddToSystemFolderType.DoNotAdd)
                        ? Visibility.Visible
                        : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Uses the same rule as AddApplicationMethodVisibility, but asks the creator about
        /// AddType.WinForm.
        /// </summary>
        public Visibility AddApplicationWinFormVisibility
        {
            get
            {
                if (mSelectedFile != null && !mCapabilitiesService.SupportsModification(SelectedFile.Path))
                {
                    return Visibility.Collapsed;
                }

                return mWorkspaceItemCreator == null
                    || mWorkspaceItemCreator.CanAddWorkspaceItem(AddType.WinForm, AddToContainerType.Add, AddToSystemFolderType.DoNotAdd)
                        ? Visibility.Visible
                        : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Visible when at least one of the method and form entries is Visible, so the group hides
        /// only when both are hidden.
        /// </summary>
        public Visibility AddContainerItemsVisibility
        {
            get
            {
                if (AddApplicationMethodVisibility == Visibility.Visible || AddApplicationWinFormVisibility == Visibility.Visible)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Visible only when the selection has Info, the container service finds a container for
        /// its Id, that container is the selection itself, and the path is modifiable and does not
        /// behave as a folder. For example, selecting a file inside container C returns C from
        /// GetContainerFile; C's Id differs from the file's, so the result is Collapsed.
        /// </summary>
        public Visibility DeployAssetVisibility
        {
            get
            {
                if (SelectedFile == null || SelectedFile.Info == null)
                {
                    return Visibility.Collapsed;
                }

                FileInformation containerFile = mWorkspaceContainerService?.GetContainerFile(SelectedFile.Info.Id);
                if (containerFile == null)
                {
                    return Visibility.Collapsed;
                }

                // Verify a container exists and doesn't behave as a folder
                if (containerFile.Id != SelectedFile.Info.Id)
                {
                    return Visibility.Collapsed;
                }

                // A missing capabilities service also collapses the entry, because the deploy
                // rules cannot be checked without it.
                if (mCapabilitiesService == null
                    || mCapabilitiesService.ContainerBehavesAsFolder(SelectedFile.Info.Path)
                    || !mCapabilitiesService.SupportsModification(SelectedFile.Info.Path))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// An unmodifiable selection hides every add entry that depends on this property. Otherwise
        /// the shell state decides, and any state other than Idle hides it.
        /// </summary>
        public Visibility AddVisibility
        {
            get
            {
                if (mSelectedFile != null && !mCapabilitiesService.SupportsModification(SelectedFile.Path))
                {
                    return Visibility.Collapsed;
                }

                if (mStateChangeService == null || mStateChangeService.State == ShellState.Idle)
                {
                    // Show add command if not opening workspace
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Offered only while no indexed file has the shared designer extension, so the entry
        /// disappears as soon as one such file exists anywhere in the workspace.
        /// </summary>
        public Visibility AddContainerVisibility
        {
            get
            {
                if (AddVisibility == Visibility.Visible && !GlobalContainerAvailable)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Requires a selected container that supports assets and whose direct Items contain no
        /// file with the local designer extension. Files deeper in the tree are not considered.
        /// </summary>
        public Visibility AddAssetContainerVisibility
        {
            get
            {
                if (AddVisibility == Visibility.Visible && mSelectedFile != null && mSelectedFile.IsContainer &&
                    !AssetGlobalContainerAvailable && mCapabilitiesService.ContainerSupportsAssets(mSelectedFile.Path))
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Offered only while no indexed file in the workspace has the environment extension.
        /// </summary>
        public Visibility AddEnvironmentOverridesVisibility
        {
            get
            {
                if (AddVisibility == Visibility.Visible && !EnvironmentOverridesAvailable)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Caches the template lookup on first read and keeps it for the life of the view model.
        /// UpdateVisibility never raises OthersVisibility, so templates that change later are not
        /// reflected. A null template service counts as Visible.
        /// </summary>
        private Visibility? mOthersVisibility;

        public Visibility OthersVisibility
        {
            get
            {
                if (!mOthersVisibility.HasValue)
                {
                    if (mTemplateService == null || mTemplateService.GetWorkspaceTemplates(TemplateType.Other).Count() > 0)
                    {
                        mOthersVisibility = Visibility.Visible;
                    }
                    else
                    {
                        mOthersVisibility = Visibility.Collapsed;
                    }
                }

                return mOthersVisibility.Value;
            }
        }

        /// <summary>
        /// Reads the workspace service's SelectedItem rather than SelectedFile. Returns null
        /// without a path; otherwise it appends " method" to what GetLastWord returns for the
        /// container type description.
        /// </summary>
        public string ApplicationMethodText
        {
            get
            {
                if (string.IsNullOrWhiteSpace(mWorkspaceService?.SelectedItem?.Path))
                {
                    return null;
                }

                var containerName = GetContainerTypeLabel(mWorkspaceService.SelectedItem);
                return containerName.GetLastWord() + " method";
            }
        }

        /// <summary>
        /// Follows the same path as ApplicationMethodText and appends " form" instead.
        /// </summary>
        public string ApplicationFormText
        {
            get
            {
                if (string.IsNullOrWhiteSpace(mWorkspaceService?.SelectedItem?.Path))
                {
                    return null;
                }

                var containerName = GetContainerTypeLabel(mWorkspaceService.SelectedItem);
                return containerName.GetLastWord() + " form";
            }
        }

        /// <summary>
        /// The Update*Availability methods write these three flags, and the visibility getters only
        /// read them.
        /// </summary>
        protected internal bool GlobalContainerAvailable { get; set; }

        protected internal bool AssetGlobalContainerAvailable { get; set; }

        protected internal bool EnvironmentOverridesAvailable { get; set; }

        protected internal ISubscriberService<IWorkspaceSelectionEvents> Subscription
        {
            get { return mSubscription; }
        }

        /// <summary>
        /// The order matters here. The value is stored first so subscribers and the availability
        /// check see it. The asset flag is recomputed without its own event, because
        /// UpdateVisibility(true) then raises AddAssetContainerVisibility along with the rest and
        /// refreshes commands.
        /// </summary>
        protected internal WorkspaceItemModel SelectedFile
        {
            get { return mSelectedFile; }
            set
            {
                mSelectedFile = value;
                mSubscription?.Subscribers.ForEach(s => s.NotifyWorkspaceSelectionChanged(mSelectedFile));
                UpdateAssetGlobalContainerAvailability(raisePropertyChanged: false);
                UpdateVisibility(true);
            }
        }

        #endregion

        #region IWorkspaceEvents

        /// <summary>
        /// Only refreshes commands. The visibility properties are raised once the workspace has
        /// opened.
        /// </summary>
        public virtual void NotifyWorkspaceOpening(string workspace)
        {
            UpdateCommands();
        }

        public virtual void NotifyWorkspaceOpened(string workspace)
        {
            UpdateVisibility(true);
        }

        /// <summary>
        /// Always returns true, so this view model never vetoes a close.
        /// </summary>
        public bool NotifyWorkspaceClosing(string workspace)
        {
            return true;
        }

        public virtual void NotifyWorkspaceClosingCancelled(string workspace)
        {
        }

        /// <summary>
        /// Unsubscribing and then nulling the field stops further workspace events. Getters that
        /// use ?. on the workspace service then return null or their fallback.
        /// </summary>
        public virtual void NotifyWorkspaceClosed(string workspace)
        {
            if (mWorkspaceService != null)
            {
                mWorkspaceService.Subscription.UnsubscribeEvents(this);
                mWorkspaceService = null;
            }

            mSubscription = null;
        }

        public virtual void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace)
        {
        }

        public virtual void NotifyWorkspaceItemRenamed(string oldPath, string newPath, ItemType type)
        {
            UpdateVisibility(true);
        }

        public virtual void NotifyWorkspaceItemDeleted(string path, ItemType type)
        {
        }

        /// <summary>
        /// Folders and other non-file items are ignored. The extension checks run in the order
        /// globals, environment, asset, and the first match updates only its own flag. Each update
        /// rescans its source rather than just setting the flag to true.
        /// </summary>
        public void NotifyWorkspaceItemAdded(string path, ItemType type)
        {
            if (type != ItemType.File)
            {
                return;
            }

            string extension = Path.GetExtension(path);
            if (extension.Equals(mGlobalsExtension, StringComparison.OrdinalIgnoreCase))
            {
                UpdateGlobalContainerAvailability();
                return;
            }

            if (extension.Equals(mEnvironmentExtension, StringComparison.OrdinalIgnoreCase))
            {
                UpdateEnvironmentOverridesAvailability();
                return;
            }

            if (extension.Equals(mAssetGlobalsExtension, StringComparison.OrdinalIgnoreCase))
            {
                this.UpdateAssetGlobalContainerAvailability(raisePropertyChanged: true);
                return;
            }
        }

        #endregion IWorkspaceEvents

        /// <summary>
        /// Picks the path to describe in this order: the container file found for the item's path,
        /// else a container parent, else the item itself. Only the description from GetFileTypeInfo
        /// is returned, and the label is discarded.
        /// </summary>
        protected internal string GetContainerTypeLabel(IWorkspaceItem item)
        {
            string path = item.Path;

            var containerInfo = mWorkspaceContainerService.GetContainerFileByPath(path);
            if (containerInfo != null)
            {
                path = containerInfo.Path;
            }
            else if (item.Parent != null && item.Parent.IsContainer)
            {
                path = item.Parent.Path;
            }

            string description;
            string label;
            mCapabilitiesService.GetFileTypeInfo(path, out label, out description);

            return description;
        }

        /// <summary>
        /// The parameter must be an object[] of exactly three elements, in the order AddType,
        /// AddToContainerType, AddToSystemFolderType. Anything else throws ArgumentException, and
        /// elements of the wrong type fail the casts with InvalidCastException.
        /// </summary>
        protected internal void AddExecute(object parameter)
        {
            object[] arguments = parameter as object[];

            if (arguments == null || arguments.Length != 3)
            {
                throw new ArgumentException($"Invalid argument: {parameter}");
            }

            mWorkspaceItemService.AddWorkspaceItem((AddType)arguments[0], (AddToContainerType)arguments[1], (AddToSystemFolderType)arguments[2]);
        }

        /// <summary>
        /// Ignores the parameter, so enablement does not depend on which add entry is bound.
        /// </summary>
        protected internal bool AddCanExecute(object parameter)
        {
            return mWorkspaceItemService.CanAddWorkspaceItem();
        }

        /// <summary>
        /// Raises every visibility and text property that depends on selection or workspace state.
        /// OthersVisibility is left out because it is cached. Passing true also makes commands
        /// re-query CanExecute.
        /// </summary>
        protected virtual void UpdateVisibility(bool updateCommands)
        {
            if (updateCommands)
            {
                UpdateCommands();
            }

            RaisePropertyChanged(nameof(AddVisibility));
            RaisePropertyChanged(nameof(AddContainerVisibility));
            RaisePropertyChanged(nameof(AddAssetContainerVisibility));
            RaisePropertyChanged(nameof(AddEnvironmentOverridesVisibility));
            RaisePropertyChanged(nameof(AddApplicationMethodVisibility));
            RaisePropertyChanged(nameof(AddApplicationWinFormVisibility));
            RaisePropertyChanged(nameof(AddContainerItemsVisibility));
            RaisePropertyChanged(nameof(DeployAssetVisibility));

            RaisePropertyChanged(nameof(ApplicationFormText));
            RaisePropertyChanged(nameof(ApplicationMethodText));
            RaisePropertyChanged(nameof(SelectedFilePath));
        }

        protected internal void UpdateCommands()
        {
            mCommandManagerService.RefreshCommands();
        }

        /// <summary>
        /// A null file list counts as no match, so the container entry is offered.
        /// </summary>
        protected internal void UpdateGlobalContainerAvailability()
        {
            var files = mWorkspaceIndexService.GetAllFiles();
            GlobalContainerAvailable = files != null && files.Any(f => Path.GetExtension(f.Path).Equals(mGlobalsExtension, StringComparison.OrdinalIgnoreCase));
            RaisePropertyChanged(nameof(AddContainerVisibility));

        }

        /// <summary>
        /// Looks only at the direct Items of SelectedFile and gives false without a selection.
        /// Callers pass false when they will raise AddAssetContainerVisibility themselves, as the
        /// SelectedFile setter does through UpdateVisibility.
        /// </summary>
        protected internal void UpdateAssetGlobalContainerAvailability(bool raisePropertyChanged)
        {
            var files = SelectedFile != null ? SelectedFile.Items.Select(f => f.Path) : Enumerable.Empty<string>();
            AssetGlobalContainerAvailable = files.Any(f => Path.GetExtension(f).Equals(mAssetGlobalsExtension, StringComparison.OrdinalIgnoreCase));
            if (raisePropertyChanged)
            {
                RaisePropertyChanged(nameof(AddAssetContainerVisibility));
            }

        }

        /// <summary>
        /// Uses the same scan as UpdateGlobalContainerAvailability against the environment
        /// extension, and a null file list also gives false.
        /// </summary>
        protected internal void UpdateEnvironmentOverridesAvailability()
        {
            var files = mWorkspaceIndexService.GetAllFiles();
            EnvironmentOverridesAvailable = files != null && files.Any(f => Path.GetExtension(f.Path).Equals(mEnvironmentExtension, StringComparison.OrdinalIgnoreCase));
            RaisePropertyChanged(nameof(AddEnvironmentOverridesVisibility));
        }
    }
}
