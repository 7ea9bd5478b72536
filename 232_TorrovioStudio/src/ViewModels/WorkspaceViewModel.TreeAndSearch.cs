using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.DragDrop;
using Torrovio.Shared;
using Torrovio.Shared.Logger;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Models;
using Torrovio.Studio.Workspace.Templates;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Torrovio.Studio.ViewModels
{
    /// <summary>
    /// Represents a view model for the Workspace view.
    /// </summary>
    public class WorkspaceViewModel : TabViewModelBase, IWorkspaceEvents, ICommandInvoker, IDragDropSource, IDragDropTarget, IDisposable
    {
        /// <summary>
        /// Minimum search length, in characters, at which a search also expands the matching
        /// containers.
        /// </summary>
        private const int EXPAND_DIRECTORY_SEARCH_LENGTH = 3;
        private readonly ILogger mLogger;
        private readonly ICapabilitiesService mCapabilitiesService;
        private readonly IDesignerService mDesignerService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private IStateChangeService mStateChangeService;
        private IDebuggerService mDebuggerService;
        private readonly IWorkspaceItemCreator mWorkspaceItemCreator;
        private readonly IMessageManifestDialogService mMessageManifestDialogService;
        private readonly IWorkspaceCommandService mWorkspaceCommandService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IDeploymentService mDeploymentService;
        private readonly IWorkspaceContainerService mWorkspaceContainerService;
        private IWorkspaceMonitorService mWorkspaceMonitorService;
        private readonly IProcessingIndicator mProcessingIndicator;
        private readonly IWorkspaceSpecialPathService mWorkspaceSpecialPathService;
        private readonly ITemplateService mTemplateService;
        private readonly IMainWindowService mMainWindowService;
        private IWorkspaceService mWorkspaceService;
        private DisposableCollectionView mFiles;
        private WorkspaceItemModel mSelectedFile;
        private string mSearchText;
        private readonly string mGlobalsExtension;
        private readonly string mAssetGlobalsExtension;
        private readonly string mEnvironmentExtension;
        private Visibility mOthersVisibility;
        private bool mOthersVisibilityInitialized = false;
        private ISubscriberService<IWorkspaceSelectionEvents> mSubscription;
        private IEnvironmentSelectionService mEnvironmentSelectionService;
        private IWorkspaceBannerService mWorkspaceBannerService;
        private string mActiveEnvironmentName;
        private BannerModel mBannerModel = null;
        private bool mIsBannerVisible = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspaceViewModel" /> class.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public WorkspaceViewModel()
        {
            // Design-time constructor with three sample items. Every service field stays null, so
            // the null branches of the getters decide what is shown.
            mFiles = new DisposableCollectionView(
                new ObservableCollection<WorkspaceItemModel>
                {
                        new WorkspaceItemModel {Name = "test", FileName="test", Path= "path", ItemType = ItemType.Directory,ItemTypeDisplayName="Folder",ItemTypeName ="Folder"},
                        new WorkspaceItemModel {Name = "test", FileName="test.file", Path= "path", ItemType = ItemType.File,ItemTypeDisplayName="File",ItemTypeName ="File" },
                        new WorkspaceItemModel {Name = "test", FileName="test", Path= "path", ItemType = ItemType.Directory,ItemTypeDisplayName="Project asset",ItemTypeName ="Project_Asset"},
                });
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspaceViewModel" /> class.
        /// </summary>
        /// <param name="diContainer">The dependency injection container.</param>
        /// <param name="commandFactory">Factory for creating command objects.</param>
        /// <param name="logger">Instance of the <see cref="ILogger" /> interface.</param>
        /// <param name="workspaceService">Instance of the <see cref="IWorkspaceService" /> interface.</param>
        /// <param name="capabilitiesService">Instance of the <see cref="ICapabilitiesService" /> interface.</param>
        /// <param name="designerService">Instance of the <see cref="IDesignerService" /> interface.</param>
        /// <param name="stateChangeService">Instance of the <see cref="IStateChangeService" /> interface.</param>
        /// <param name="debuggerService">Instance of the <see cref="IDebuggerService" /> interface.</param>
        /// <param name="workspaceIndexService">Instance of the <see cref="IWorkspaceIndexService" /> interface.</param>
        /// <param name="workspaceMonitorService">Instance of the <see cref="IWorkspaceMonitorService" /> interface.</param>
        /// <param name="workspaceItemCreator">Instance of the <see cref="IWorkspaceItemCreator" /> interface.</param>
        /// <param name="designerIndexService">Instance of the <see cref="IDesignerIndexService" /> interface.</param>
        /// <param name="subscription">Instance of the <see cref="ISubscriberService{T}" /> interface with T = <see cref="IWorkspaceSelectionEvents" />.
        /// </param>
        /// <param name="messageManifestService">instance of <see cref="IMessageManifestDialogService"/> interface.</param>
        /// <param name="workspaceCommandService">instance of <see cref="IWorkspaceCommandService"/> interface.</param>
        /// <param name="deploymentService">Instance of the <see cref="IDeploymentService" /> interface.</param>
        /// <param name="workspaceContainerService">Instance of the <see cref="IWorkspaceContainerService" /> interface.</param>
        /// <param name="processingIndicator">instance of <see cref="IProcessingIndicator"/> interface</param>
        /// <param name="workspaceSpecialPathService">instance of <see cref="IWorkspaceSpecialPathService"/> interface</param>
        /// <param name="templateService">instance of <see cref="ITemplateService"/> interface</param>
        /// <param name="mainWindowService">instance of main window service</param>
        /// <param name="environmentSelectionService">instance of <see cref="IEnvironmentSelectionService"/></param>
        /// <param name="workspaceBannerService">instance of <see cref="IWorkspaceBannerService"/></param>
        public WorkspaceViewModel(
            IDIContainer diContainer,
            ICommandFactory commandFactory,
            ILogger logger,
            IWorkspaceService workspaceService,
            ICapabilitiesService capabilitiesService,
            IDesignerService designerService,
            IStateChangeService stateChangeService,
            IDebuggerService debuggerService,
            IWorkspaceIndexService workspaceIndexService,
            IWorkspaceMonitorService workspaceMonitorService,
            IWorkspaceItemCreator workspaceItemCreator,
            IDesignerIndexService designerIndexService,
            ISubscriberService<IWorkspaceSelectionEvents> subscription,
            IMessageManifestDialogService messageManifestService,
            IWorkspaceCommandService workspaceCommandService,
            IDeploymentService deploymentService,
            IWorkspaceContainerService workspaceContainerService,
            IProcessingIndicator processingIndicator,
            IWorkspaceSpecialPathService workspaceSpecialPathService,
            ITemplateService templateService,
            IMainWindowService mainWindowService,
            IEnvironmentSelectionService environmentSelectionService,
            IWorkspaceBannerService workspaceBannerService)
            : base(diContainer)
        {
            // Services are stored as given, without null checks. Several getters test for null
            // because NotifyWorkspaceClosed clears some of them.
            mLogger = logger;
            mWorkspaceService = workspaceService;
            mCapabilitiesService = capabilitiesService;
            mDesignerService = designerService; 
            mDesignerIndexService = designerIndexService;
            mStateChangeService = stateChangeService;
            mDebuggerService = debuggerService;
            mWorkspaceIndexService = workspaceIndexService;
            mWorkspaceMonitorService = workspaceMonitorService;
            mWorkspaceItemCreator = workspaceItemCreator;
            mMessageManifestDialogService = messageManifestService;
            mWorkspaceCommandService = workspaceCommandService;
            mDeploymentService = deploymentService;
            mWorkspaceContainerService = workspaceContainerService;
            mProcessingIndicator = processingIndicator;
            mWorkspaceSpecialPathService = workspaceSpecialPathService;
            mTemplateService = templateService;
            mMainWindowService = mainWindowService;
            mEnvironmentSelectionService = environmentSelectionService;
            mWorkspaceBannerService = workspaceBannerService;
            mSubscription = subscription;

            // The view wraps the model's live item collection, so items added to the model appear
            // without rebuilding it.
            mFiles = new DisposableCollectionView(mWorkspaceService.Model.Items)
            {
                Filter = OnFilter
            };

            OpenItemCommand = commandFactory.CreateCommand(OpenItemExecute, OpenItemCanExecute);
            AddCommand = commandFactory.CreateCommand(AddExecute, AddCanExecute);
            RunCommand = commandFactory.CreateCommand(RunExecute, RunCanExecute);
            StopCommand = commandFactory.CreateCommand(StopExecute, StopCanExecute);
            SelectedItemChangedCommand = commandFactory.CreateCommand(SelectedItemChangedExecute);
            WorkspaceSelectedCommand = commandFactory.CreateCommand(WorkspaceSelectedExecute);
            StepIntoCommand = commandFactory.CreateCommand(StepIntoExecute, StepIntoCanExecute);
            StepOutCommand = commandFactory.CreateCommand(StepOutExecute, StepOutCanExecute);
            StepOverCommand = commandFactory.CreateCommand(StepOverExecute, StepOverCanExecute);
            StepBackCommand = commandFactory.CreateCommand(StepBackExecute, StepBackCanExecute);
            RunContinueCommand = commandFactory.CreateCommand(RunContinueExecute, RunContinueCanExecute);
            RunWithoutDebuggerCommand = commandFactory.CreateCommand(RunWithoutDebuggerExecute, RunWithoutDebuggerCanExecute);
            ExpandAllCommand = commandFactory.CreateCommand(ExpandAllExecute);
            CollapseAllCommand = commandFactory.CreateCommand(CollapseAllExecute);
            ExpandThisCommand = commandFactory.CreateCommand(ExpandThisExecute, ExpandThisCanExecute);
            CollapseThisCommand = commandFactory.CreateCommand(CollapseThisExecute, CollapseThisCanExecute);
            EditMessageManifestCommand = commandFactory.CreateCommand(EditMessageManifestExecute);
            ProjectPropertiesCommand = commandFactory.CreateCommand(ProjectPropertiesExecute);
            SelectEnvironmentCommand = commandFactory.CreateCommand(SelectEnvironmentExecute);
            UpdateAvailableCommand = commandFactory.CreateCommand(UpdateAvailableExecute, UpdateAvailableCanExecute);

            // Registers this instance for the IWorkspaceEvents callbacks. NotifyWorkspaceClosed
            // removes it.
            mWorkspaceService.Subscription.SubscribeEvents(this);

            mEnvironmentSelectionService.ActiveEnvironmentChanged += EnvironmentSelectionService_ActiveEnvironmentChanged;

            // The state change and debugger services may be absent, so their handlers are attached
            // only when present. The getters treat a missing service as showing the button.
            if (mStateChangeService != null)
            {
                mStateChangeService.StateChanged += StateChangeService_StateChanged;
            }

            mWorkspaceMonitorService.WorkspaceFileChanged += WorkspaceMonitorService_WorkspaceFileChanged;

            if (mDebuggerService != null)
            {
                mDebuggerService.StateChanged += DebuggerService_StateChanged;
            }

            // The extensions must be read before the availability updates below, which compare
            // file extensions against them.
            mGlobalsExtension = mCapabilitiesService.GetSharedDesignerExtension();
            mAssetGlobalsExtension = mCapabilitiesService.GetLocalDesignerExtension();
            mEnvironmentExtension = mCapabilitiesService.GetEnvironmentExtension();
            // Seeds the flags from the current index so the add buttons start in the matching
            // state.
            UpdateGlobalContainerAvailability();
            UpdateEnvironmentOverridesAvailability();

            mWorkspaceBannerService.ContentChanged += WorkspaceServiceContentChanged;
            mWorkspaceBannerService.VisibilityChanged += WorkspaceServiceVisibilityChanged;
        }

        /// <summary>
        /// Gets the command to step into.
        /// </summary>
        /// <value>An instance of the <see cref="ICommand" /> interface.</value>
        public ICommand StepIntoCommand { get; private set; }

        /// <summary>
        /// Gets the command to step out.
        /// </summary>
        /// <value>An instance of the <see cref="ICommand" /> interface.</value>
        public ICommand StepOutCommand { get; private set; }

        /// <summary>
        /// Gets the command to step over.
        /// </summary>
        /// <value>An instance of the <see cref="ICommand" /> interface.</value>
        public ICommand StepOverCommand { get; private set; }

        /// <summary>
        /// Gets the command to step back.
        /// </summary>
        /// <value>An instance of the <see cref="ICommand" /> interface.</value>
        public ICommand StepBackCommand { get; private set; }

        /// <summary>
        /// Gets the command to run with debugger or to continue.
        /// </summary>
        /// <value>An instance of the <see cref="ICommand" /> interface.</value>
        public ICommand RunContinueCommand { get; private set; }

        /// <summary>
        /// Gets the command to run without debugger.
        /// </summary>
        /// <value>An instance of the <see cref="ICommand" /> interface.</value>
        public ICommand RunWithoutDebuggerCommand { get; private set; }

        /// <summary>
        /// Gets the command that expands all the items
        /// </summary>
        public ICommand ExpandAllCommand { get; }

        /// <summary>
        /// Gets the command that collapses all the items
        /// </summary>
        public ICommand CollapseAllCommand { get; }

        /// <summary>
        /// Gets the command that expands the selected item
        /// </summary>
        public ICommand ExpandThisCommand { get; }

        /// <summary>
        /// Gets the command that collapses the selected item
        /// </summary>
        public ICommand CollapseThisCommand { get; }

        /// <summary>
        /// Gets the command that edit message manifest
        /// </summary>
        public ICommand EditMessageManifestCommand { get; }

        /// <summary>
        /// Gets the command that edit project properties
        /// </summary>
        public ICommand ProjectPropertiesCommand { get; }

        /// <summary>
        /// Gets the command that select environment
        /// </summary>
        public ICommand SelectEnvironmentCommand { get; }

        /// <summary>
        /// Gets the command that selects the update available file
        /// </summary>
        public ICommand UpdateAvailableCommand { get; }

        /// <summary>
        /// Gets the instance of <see cref="ISubscriberService{T}"/> Interface
        /// </summary>
        protected internal ISubscriberService<IWorkspaceSelectionEvents> Subscription
        {
            get { return mSubscription; }
        }

        /// <summary>
        /// Gets the visibility of the debugger buttons.
        /// </summary>
        /// <value>An instance of the <see cref="Visibility" /> structure.</value>
        public Visibility DebuggerPausedVisibility
        {
            get
            {
                // Also gates the step commands through their CanExecute methods.
                return (mDebuggerService == null || mDebuggerService.State == DebuggerState.Paused) ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets or sets whether the global container is available in the workspace.
        /// </summary>
        protected internal bool GlobalContainerAvailable { get; set; } = false;

        /// <summary>
        /// Gets or sets whether the asset global container is available in the workspace.
        /// </summary>
        protected internal bool AssetGlobalContainerAvailable { get; set; } = false;

        /// <summary>
        /// Gets or sets whether environment overrides are available in the workspace.
        /// </summary>
        protected internal bool EnvironmentOverridesAvailable { get; set; } = false;

        /// <summary>
        /// Gets the collection of files in the workspace.
        /// </summary>
        /// <value>An instance of the <see cref="ICollectionView" /> interface.</value>
        public ICollectionView Files
        {
            get { return mFiles; }
        }

        /// <summary>
        /// Gets or sets the selected file in the <see cref="Files" /> collection.
        /// </summary>
        /// <value>An instance of the <see cref="FileModel" /> class.</value>
        protected internal WorkspaceItemModel SelectedFile
        {
            get { return mSelectedFile; }
            set
            {
                mSelectedFile = value;

                // Subscribers are notified first. The asset flag is then recomputed before
                // UpdateVisibility re-raises the properties that read it.
                Subscription?.Subscribers.ForEach(s => s.NotifyWorkspaceSelectionChanged(mSelectedFile));

                // Passing false avoids a duplicate event, because UpdateVisibility already raises
                // AddAssetContainerVisibility.
                UpdateAssetGlobalContainerAvailability(false);
                UpdateVisibility(true);
            }
        }

        /// <summary>
        /// Gets or sets the selected file in the <see cref="Files" /> collection.
        /// This property is required for scrolling into the selected file
        /// if its name is modified in the context menu.
        /// </summary>
        /// <value>An instance of the <see cref="FileModel" /> class.</value>
        public WorkspaceItemModel FileToSelect { get; set; }

        /// <summary>
        /// Gets the visibility of the open button.
        /// </summary>
        /// <value>An instance of the <see cref="Visibility" /> structure.</value>
        public Visibility OpenVisibility
        {
            get
            {
                return (SelectedFile != null && SelectedFile.IsFile) ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the visibility of the add button.
        /// </summary>
        /// <value>An instance of the <see cref="Visibility" /> structure.</value>
        public Visibility AddVisibility
        {
            get
            {
                // show the add button only if root selected or 
                // selected item is not dll (which cant be added items)
                if ((mSelectedFile != null) && !mCapabilitiesService.SupportsModification(SelectedFile.Path))
                {
                    return Visibility.Collapsed;
                }

                return (mStateChangeService == null || mStateChangeService.State == ShellState.Design) ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the first visibility of the global container add button.
        /// </summary>
        /// <value>An instance of the <see cref="Visibility" /> structure.</value>
        public Visibility AddContainerVisibility
        {
            get
            {
                // Hidden once a shared globals file exists anywhere in the workspace, so at most
                // one is offered.
                return AddVisibility == Visibility.Visible && !GlobalContainerAvailable ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the second (asset) visibility of the global container add button.
        /// </summary>
        /// <value>An instance of the <see cref="Visibility" /> structure.</value>
        public Visibility AddAssetContainerVisibility
        {
            get
            {
                // The selection must be a container that supports assets and has no asset globals
                // file among its direct children.
                return AddVisibility == Visibility.Visible 
                    && SelectedFile != null
                    && SelectedFile.IsContainer
                    && !AssetGlobalContainerAvailable
                    && mCapabilitiesService.ContainerSupportsAssets(SelectedFile.Path) ?
                        Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the visibility of the environment overrides add button.
        /// </summary>
        /// <value>An instance of the <see cref="Visibility" /> structure.</value>
        public Visibility AddEnvironmentOverridesVisibility
        {
            get
            {
                return AddVisibility == Visibility.Visible && !EnvironmentOverridesAvailable ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the visibility of the run button.
        /// </summary>
        /// <value>An instance of the <see cref="Visibility" /> structure.</value>
        public Visibility RunVisibility
        {
            get
            {
                return (mStateChangeService == null || mStateChangeService.State == ShellState.Design) ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the visibility of the stop button.
        /// </summary>
        /// <value>An instance of the <see cref="Visibility" /> structure.</value>
        public Visibility StopVisibility
        {
            get
            {
                // Stop is offered in both the Run and Execute states.
                return (mStateChangeService == null || mStateChangeService.State == ShellState.Run || mStateChangeService.State == ShellState.Execute) ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the visibility of the debugger buttons.
        /// </summary>
        /// <value>An instance of the <see cref="Visibility" /> structure.</value>
        public Visibility DebuggerVisibility
        {
            get
            {
                if (mWorkspaceIndexService != null && !mWorkspaceIndexService.IsOpen())
                {
                    return Visibility.Collapsed;
                }

                // With no open workspace the debugger buttons are hidden whatever the debugger
                // state. A missing index service skips this check.
                return (mDebuggerService == null || mDebuggerService.State == DebuggerState.Stepping ||
                    mDebuggerService.State == DebuggerState.Paused) ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the visibility of the step back button.
        /// </summary>
        /// <value>An instance of the <see cref="Visibility" /> structure.</value>
        public Visibility StepBackVisibility
        {
            get
            {
                // With no debugger service this is Collapsed, even though DebuggerVisibility is
                // Visible in that case.
                return DebuggerVisibility == Visibility.Visible && mDebuggerService != null &&
                    mDebuggerService.StepBackSupported ?
                        Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the visibility of the run with debugger button.
        /// </summary>
        /// <value>An instance of the <see cref="Visibility" /> structure.</value>
        public Visibility RunContinueVisibility
        {
            get
            {
                return mStateChangeService == null || mStateChangeService.State == ShellState.Design
                    || mDebuggerService?.State == DebuggerState.Paused ?
                        Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the visibility of the run without debugger button.
        /// </summary>
        /// <value>An instance of the <see cref="Visibility" /> structure.</value>
        public Visibility RunWithoutDebuggerVisibility
        {
            get
            {
                return (mStateChangeService == null || mStateChangeService.State == ShellState.Design) ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the text of the run continue button.
        /// </summary>
        /// <value>An instance of the <see cref="string" /> structure.</value>
        public string RunContinueText
        {
            // "Continue" shows only in the Run shell state. A missing service or any other state
            // shows "Run all".
            get { return mStateChangeService == null || mStateChangeService.State != ShellState.Run ? "Run all" : "Continue"; }
        }

        /// <summary>
        /// Gets or sets the search filter.
        /// </summary>
        /// <value>An instance of the <see cref="string" /> class.</value>
        public string SearchText
        {
            get
            {
                return mSearchText;
            }

            set
            {
                mSearchText = value;

                RaisePropertyChanged(nameof(SearchText));

                // Re-runs OnFilter over every top-level item, so each change walks the whole tree.
                RefreshView();
            }
        }

        /// <summary>
        /// Gets whether the search is expanding all directories
        /// </summary>
        protected internal bool ShouldExpandDirectories
        {
            get
            {
                // The length counts spaces too. " ab" has length 3 and expands, while "   " is
                // blank and does not.
                return !string.IsNullOrWhiteSpace(SearchText) &&
                    SearchText.Length >= EXPAND_DIRECTORY_SEARCH_LENGTH;
            }
        }

        /// <summary>
        /// Gets the visibility of the expand/collapse this context menu
        /// </summary>
        public Visibility ExpandCollapseThisVisibility
        {
            get
            {
                if (SelectedFile == null || !SelectedFile.IsContainer)
                {
                    return Visibility.Collapsed;
                }

                // A plain directory needs at least one child, and a container host needs at least
                // two. Example: a host with exactly one child offers neither expand nor collapse.
                if ((SelectedFile.ImmutableItemType == ItemType.Directory
                    && SelectedFile.Items.Count > 0)
                    || (SelectedFile.ImmutableItemType == ItemType.DirectoryContainerHost
                        && SelectedFile.Items.Count > 1))
                {
                    return Visibility.Visible;
                }
                
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the project name
        /// </summary>
        public string ProjectName
        {
            // Null after close, once the workspace service is released.
            get { return mWorkspaceService?.Model.Name; }
        }

        /// <summary>
        /// Contains the model which is used to invoke a notification.
        /// </summary>
        public BannerModel BannerModel
        {
            get { return mBannerModel; }

            set
            {
                mBannerModel = value;
                RaisePropertyChanged(nameof(BannerModel));
            }
        }

        /// <summary>
        /// Indicates whether the notification banner is visible.
        /// </summary>
        public bool IsBannerVisible
        {
            get { return mIsBannerVisible; }

            set
            {
                mIsBannerVisible = value;
                RaisePropertyChanged(nameof(IsBannerVisible));
            }
        }

        /// <summary>
        /// Application +procedure visibility
        /// </summary>
        public Visibility AddApplicationMethodVisibility
        {
            get
            {
                // show the add button only if root selected or 
                // selected item is not dll (which cant be added items)
                if (mSelectedFile != null)
                {
                    // A missing capabilities service counts as allowing modification.
                    if (mCapabilitiesService?.SupportsModification(SelectedFile.Path) == false)
                    {
                        return Visibility.Collapsed;
                    }
                }

                // The check uses automation, adding to a container, and no system folder.
                if (mWorkspaceItemCreator != null && !mWorkspaceItemCreator.CanAddWorkspaceItem(AddType.Automation, AddToContainerType.Add, AddToSystemFolderType.DoNotAdd))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Application +WinForm visibility
        /// </summary>
        public Visibility AddApplicationWinFormVisibility
        {
            get
            {
                // show the add button only if root selected or 
                // selected item is not dll (which cant be added items)
                if ((mSelectedFile != null) && !mCapabilitiesService.SupportsModification(SelectedFile.Path))
                {
                    return Visibility.Collapsed;
                }

                if (mWorkspaceItemCreator != null && !mWorkspaceItemCreator.CanAddWorkspaceItem(AddType.WinForm, AddToContainerType.Add, AddToSystemFolderType.DoNotAdd))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Application and +procedure/winform menus visibility
        /// </summary>
        public Visibility AddContainerItemsVisibility
        {
            get
            {
                // The parent menu shows when at least one of its two entries would.
                return AddApplicationMethodVisibility == Visibility.Visible
                    || AddApplicationWinFormVisibility == Visibility.Visible
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the visibility of the deploy asset button.
        /// </summary>
        /// <value>An instance of the <see cref="Visibility" /> structure.</value>
        public Visibility DeployAssetVisibility
        {
            get
            {
                if (SelectedFile == null || SelectedFile.Info == null)
                {
                    return Visibility.Collapsed;
                }

                // The lookup returns the container that holds the item. Deploy is offered only
                // when that container is the selected item itself, so children inside a container
                // never show it.
                var containerFile = mWorkspaceContainerService?.GetContainerFile(SelectedFile.Info.Id);

                if (containerFile == null)
                {
                    return Visibility.Collapsed;
                }

                if (containerFile.Id != SelectedFile.Info.Id)
                {
                    return Visibility.Collapsed;
                }

                // Containers that behave as folders or cannot be modified are not deployable. A
                // missing capabilities service hides the button too.
                if (mCapabilitiesService == null || mCapabilitiesService.ContainerBehavesAsFolder(SelectedFile.Info.Path)
                    || !mCapabilitiesService.SupportsModification(SelectedFile.Info.Path))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns the selected file path or the project path if nothing is selected
        /// </summary>
        public string SelectedFilePath
        {
            get
            {
                // Falls back to the workspace file when nothing is selected. Both are null after
                // close.
                return SelectedFile != null ? SelectedFile.Path : mWorkspaceService?.WorkspaceFile;
            }
        }

        /// <summary>
        /// Others icon visibility
        /// </summary>
        public Visibility OthersVisibility
        {
            get
            {
                // The template query runs only on the first read, and the result is kept for the
                // life of this instance. It is not in UpdateVisibility's list.
                if (!mOthersVisibilityInitialized)
                {
                    var otherfiles = mTemplateService?.GetWorkspaceTemplates(TemplateType.CustomFile);

                    // A missing template service shows the icon. Otherwise at least one custom
                    // file template is needed.
                    if (mTemplateService == null || otherfiles.Count() > 0)
                    {
                        mOthersVisibility = Visibility.Visible;
                    }
                    else
                    {
                        mOthersVisibility = Visibility.Collapsed;
                    }

                    mOthersVisibilityInitialized = true;
                }

                return mOthersVisibility;
            }
        }

        /// <summary>
        /// Name of the active environment
        /// </summary>
        public string ActiveEnvironmentName
        {
            get { return mActiveEnvironmentName; }
            set
            {
                mActiveEnvironmentName = value;
                RaisePropertyChanged(nameof(ActiveEnvironmentName));
            }
        }

        /// <summary>
        /// Label string of name + container method
        /// </summary>
        public string ApplicationMethodText
        {
            get
            {
                // Null when the workspace service has no selected item with a path, as after
                // close. Otherwise this is the last word of the container's type label followed by
                // " method".
                if (string.IsNullOrWhiteSpace(mWorkspaceService?.SelectedItem?.Path))
                {
                    return null;
                }
                var containerType = GetContainerTypeLabel(mWorkspaceService.SelectedItem);
                return containerType.GetLastWord() + " method";
            }
        }

        /// <summary>
        /// Label string of name + container form
        /// </summary>
        public string ApplicationFormText
        {
            get
            {
                if (string.IsNullOrWhiteSpace(mWorkspaceService?.SelectedItem?.Path))
                {
                    return null;
                }
                var containerType = GetContainerTypeLabel(mWorkspaceService.SelectedItem);
                return containerType.GetLastWord() + " form";
            }
        }

        /// <summary>
        /// Gets the command for opening an item.
        /// </summary>
        /// <value>An instance of the <see cref="ICommand" /> interface.</value>
        public ICommand OpenItemCommand { get; private set; }

        /// <summary>
        /// Gets the command for adding an item.
        /// </summary>
        /// <value>An instance of the <see cref="ICommand" /> interface.</value>
        public ICommand AddCommand { get; private set; }

        /// <summary>
        /// Gets the command for running an item.
        /// </summary>
        /// <value>An instance of the <see cref="ICommand" /> interface.</value>
        public ICommand RunCommand { get; private set; }

        /// <summary>
        /// Gets the command for stopping an item.
        /// </summary>
        /// <value>An instance of the <see cref="ICommand" /> interface.</value>
        public ICommand StopCommand { get; private set; }

        /// <summary>
        /// Gets the command for changing the selected item.
        /// </summary>
        /// <value>An instance of the <see cref="ICommand" /> interface.</value>
        public ICommand SelectedItemChangedCommand { get; private set; }

        /// <summary>
        /// Gets the command for changing the selected item.
        /// </summary>
        /// <value>An instance of the <see cref="ICommand" /> interface.</value>
        public ICommand WorkspaceSelectedCommand { get; }

        /// <summary>
        /// Used to notify that the workspace is opening.
        /// </summary>
        /// <param name="workspace">
        /// The file path of the workspace.
        /// </param>
        public void NotifyWorkspaceOpening(string workspace)
        {
            // Only requeries commands. Visibility is refreshed in NotifyWorkspaceOpened.
            UpdateCommands();
        }

        /// <summary>
        /// Used to notify that the workspace is opened.
        /// </summary>
        /// <param name="workspace">
        /// The file path of the workspace.
        /// </param>
        public void NotifyWorkspaceOpened(string workspace)
        {
            UpdateVisibility(true);
            // The name is read once the workspace is open. After that, the
            // ActiveEnvironmentChanged handler keeps it current.
            ActiveEnvironmentName = mEnvironmentSelectionService.GetActiveEnvironmentName();
        }

        /// <summary>
        /// Used to notify that the workspace is closing.
        /// </summary>
        /// <param name="workspace">
        /// The file path of the workspace.
        /// </param>
        /// <returns>
        /// True if the workspace may be closed.
        /// </returns>
        public bool NotifyWorkspaceClosing(string workspace)
        {
            // This view model never vetoes closing.
            return true;
        }

        /// <summary>
        /// Used to notify that closing the workspace was canceled.
        /// </summary>
        /// <param name="workspace">
        /// The file path of the workspace.
        /// </param>
        public void NotifyWorkspaceClosingCancelled(string workspace)
        {
            // nothing to do
        }

        /// <summary>
        /// Used to notify that the workspace is closed.
        /// </summary>
        /// <param name="workspace">
        /// The file path of the workspace.
        /// </param>        
        public void NotifyWorkspaceClosed(string workspace)
        {
            // Detaches from the services tied to the open workspace and clears them. Nothing here
            // reattaches them, so later reads take the null branches. The environment and banner
            // handlers stay attached until Dispose.
            if (mWorkspaceService != null)
            {
                mWorkspaceService.Subscription.UnsubscribeEvents(this);
                mWorkspaceService = null;
            }

            if (mStateChangeService != null)
            {
                mStateChangeService.StateChanged -= StateChangeService_StateChanged;
                mStateChangeService = null;
            }

            if (mWorkspaceMonitorService != null)
            {
                mWorkspaceMonitorService.WorkspaceFileChanged -= WorkspaceMonitorService_WorkspaceFileChanged;
                mWorkspaceMonitorService = null;
            }

            if (mDebuggerService != null)
            {
                mDebuggerService.StateChanged -= DebuggerService_StateChanged;
                mDebuggerService = null;
            }

            // The field is cleared directly, so no selection notification or visibility update
            // runs during close.
            mSelectedFile = null;
            mSubscription = null;
            mEnvironmentSelectionService.ResetActiveEnvironment();
        }

        /// <summary>
        /// Used to notify that the workspace is renamed.
        /// </summary>
        /// <param name="oldWorkspace">
        /// The old file path of the workspace.
        /// </param>
        /// <param name="newWorkspace">
        /// The new file path of the workspace.
        /// </param>
        public void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace)
        {
            RaisePropertyChanged(nameof(ProjectName));
        }

        /// <summary>
        /// Used to notify that the item is added.
        /// </summary>
        /// <param name="path">
        /// The added item file path.
        /// </param>
        /// <param name="type">
        /// The added item type.
        /// </param>
        public void NotifyWorkspaceItemAdded(string path, ItemType type)
        {
            // Folders and other non-file items cannot change any availability flag.
            if (type != ItemType.File)
            {
                return;
            }

            string extension = Path.GetExtension(path);

            // Case is ignored. Only the first matching branch runs, so when two configured
            // extensions are equal, only the earlier flag is refreshed.
            if (extension.Equals(mGlobalsExtension, StringComparison.OrdinalIgnoreCase))
            {
                UpdateGlobalContainerAvailability();
            }
            else if (extension.Equals(mEnvironmentExtension, StringComparison.OrdinalIgnoreCase))
            {
                UpdateEnvironmentOverridesAvailability();
            }
            else if (extension.Equals(mAssetGlobalsExtension, StringComparison.OrdinalIgnoreCase))
            {
                UpdateAssetGlobalContainerAvailability(true);
            }
        }

        /// <summary>
        /// Used to notify that the item is renamed.
        /// </summary>
        /// <param name="oldPath">
        /// The old file path.
        /// </param>
        /// <param name="newPath">
        /// The new file path.
        /// </param>
        /// <param name="type">
        /// The item type.
        /// </param>
        public void NotifyWorkspaceItemRenamed(string oldPath, string newPath, ItemType type)
        {
            UpdateVisibility(true);
        }

        /// <summary>
        /// Used to notify that the item is deleted.
        /// </summary>
        /// <param name="path">
        /// The deleted item file path.
        /// </param>
        /// <param name="type">
        /// The deleted item type.
        /// </param>
        public void NotifyWorkspaceItemDeleted(string path, ItemType type)
        {
            // no code required
        }

        /// <summary>
        /// Checks whether a command is supported.
        /// </summary>
        /// <param name="command">
        /// The command type.
        /// </param>
        /// <returns>
        /// True if the command is supported; otherwise, False.
        /// </returns>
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
                    // Support mirrors the deploy button, which also requires SelectedFile and its
                    // Info to be set. InvokeCommand reads them without checks, so call this first.
                    return DeployAssetVisibility == Visibility.Visible;

                // the following commands are supported by all workspace items
                case CommandType.AddFile:
                // AddFile, AddFolder and unknown commands are reported unsupported here and are
                // ignored by InvokeCommand.
                case CommandType.AddFolder:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Invokes a command.
        /// </summary>
        /// <param name="command">
        /// The command type.
        /// </param>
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

                // the following commands are supported by all workspace items
                case CommandType.AddFile:
                case CommandType.AddFolder:
                default:
                    return;
            }
        }

        /// <summary>
        /// Executes the command for opening an item.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for executing the command.
        /// </param>
        protected internal void OpenItemExecute(object parameter)
        {
            WorkspaceItemModel item = parameter as WorkspaceItemModel;
            // The parameter must be a WorkspaceItemModel, because its Name is read for the
            // progress text before the open runs. The item is selected only if the open succeeds.
            mProcessingIndicator.ShowAndClear("Opening " + item.Name + "...", () =>
                {
                    if (mWorkspaceCommandService.Open(item))
                    {
                        item.IsSelected = true;
                    }
                });
        }

        /// <summary>
        /// Checks whether the command can be executed.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for checking the command.
        /// </param>
        /// <returns>
        /// True if the command can be executed; otherwise, False.
        /// </returns>
        protected internal bool OpenItemCanExecute(object parameter)
        {
            WorkspaceItemModel item = parameter as WorkspaceItemModel;

            return mWorkspaceCommandService.CanOpen(item);
        }

        /// <summary>
        /// Executes the command for adding an item.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for executing the command.
        /// </param>
        protected internal void AddExecute(object parameter)
        {
            // Expects an object[3] of AddType, AddToContainerType and AddToSystemFolderType. The
            // third element is checked by AddCanExecute but not passed on, and the created asset
            // id is discarded.
            object[] parameters = parameter as object[];

            if (parameters == null || parameters.Length != 3)
            {
                throw new ArgumentException(string.Format("Invalid argument: {0}", parameter));
            }

            AddType type = (AddType)parameters[0];
            AddToContainerType containerType = (AddToContainerType)parameters[1];
            string assetId;

            mWorkspaceItemCreator.AddWorkspaceItem(type, containerType, out assetId);
        }

        /// <summary>
        /// Checks whether the command can be executed.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for checking the command.
        /// </param>
        /// <returns>
        /// True if the command can be executed; otherwise, False.
        /// </returns>
        protected internal bool AddCanExecute(object parameter)
        {
            // A null parameter disables the command without throwing. A non-array or an array of
            // the wrong length throws.
            if (parameter == null)
            {
                return false;
            }

            object[] parameters = parameter as object[];

            if (parameters == null)
            {
                throw new ArgumentException(string.Format("{0} must be of {1} type.", nameof(parameter), typeof(object[])));
            }

            if (parameters.Length != 3)
            {
                throw new ArgumentException("parameter must be an object array with 3 elements");
            }

            return mWorkspaceItemCreator.CanAddWorkspaceItem((AddType)parameters[0], (AddToContainerType)parameters[1], (AddToSystemFolderType)parameters[2]);
        }

        /// <summary>
        /// Executes the command for running an item.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for executing the command.
        /// </param>
        protected internal void RunExecute(object parameter)
        {
            // true requests a run with the debugger. RunWithoutDebuggerExecute passes false.
            mDebuggerService.Start(true);
        }

        /// <summary>
        /// Checks whether the command can be executed.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for checking the command.
        /// </param>
        /// <returns>
        /// True if the command can be executed; otherwise, False.
        /// </returns>
        protected internal bool RunCanExecute(object parameter)
        {
            // With no open workspace, running is disabled even in the Design state.
            if (!mWorkspaceIndexService.IsOpen())
            {
                return false;
            }

            return RunVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Executes the command for stopping an item.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for executing the command.
        /// </param>
        protected internal void StopExecute(object parameter)
        {
            mDebuggerService.Stop();
        }

        /// <summary>
        /// Checks whether the command can be executed.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for checking the command.
        /// </param>
        /// <returns>
        /// True if the command can be executed; otherwise, False.
        /// </returns>
        protected internal bool StopCanExecute(object parameter)
        {
            return StopVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Checks whether the command can be executed.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for checking the command.
        /// </param>
        /// <returns>
        /// True if the command can be executed; otherwise, False.
        /// </returns>
        protected internal bool StepIntoCanExecute(object parameter)
        {
            return DebuggerPausedVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Executes the command for step into.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for executing the command.
        /// </param>
        protected internal void StepIntoExecute(object parameter)
        {
            mDebuggerService.StepInto();
        }
        
        /// <summary>
        /// Checks whether the command can be executed.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for checking the command.
        /// </param>
        /// <returns>
        /// True if the command can be executed; otherwise, False.
        /// </returns>
        protected internal bool StepOutCanExecute(object parameter)
        {
            return DebuggerPausedVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Executes the command for step out.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for executing the command.
        /// </param>
        protected internal void StepOutExecute(object parameter)
        {
            mDebuggerService.StepOut();
        }

        /// <summary>
        /// Checks whether the command can be executed.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for checking the command.
        /// </param>
        /// <returns>
        /// True if the command can be executed; otherwise, False.
        /// </returns>
        protected internal bool StepOverCanExecute(object parameter)
        {
            return DebuggerPausedVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Executes the command for step over.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for executing the command.
        /// </param>
        protected internal void StepOverExecute(object parameter)
        {
            mDebuggerService.StepOver();
        }

        /// <summary>
        /// Checks whether the command can be executed.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for checking the command.
        /// </param>
        /// <returns>
        /// True if the command can be executed; otherwise, False.
        /// </returns>
        protected internal bool StepBackCanExecute(object parameter)
        {
            // Both must hold: the debugger is paused and it reports step-back support. With no
            // debugger this is false, even though the paused visibility is Visible.
            return DebuggerPausedVisibility == Visibility.Visible
                && mDebuggerService?.StepBackSupported == true;
        }

        /// <summary>
        /// Executes the command for step back.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for executing the command.
        /// </param>
        protected internal void StepBackExecute(object parameter)
        {
            mDebuggerService.StepBack();
        }

        /// <summary>
        /// Checks whether the command can be executed.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for checking the command.
        /// </param>
        /// <returns>
        /// True if the command can be executed; otherwise, False.
        /// </returns>
        protected internal bool RunContinueCanExecute(object parameter)
        {
            if (!mWorkspaceIndexService.IsOpen())
            {
                return false;
            }

            return RunContinueVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Executes the command for run continue.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for executing the command.
        /// </param>
        protected internal void RunContinueExecute(object parameter)
        {
            // Idle starts a debug run and Paused resumes. Any other state throws
            // ApplicationException, with the state in the message.
            switch (mDebuggerService.State)
            {
                case DebuggerState.Idle:
                    mDebuggerService.Start(true);
                    break;

                case DebuggerState.Paused:
                    mDebuggerService.Resume();
                    break;

                case DebuggerState.Active:
                case DebuggerState.Stepping:
                default:
                    throw new ApplicationException(string.Format("{0} is in invalid state: {1}", nameof(mDebuggerService), mDebuggerService.State));
            }
        }

        /// <summary>
        /// Executes the command for run without debugger.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for executing the command.
        /// </param>
        protected internal void RunWithoutDebuggerExecute(object parameter)
        {
            mDebuggerService.Start(false);
        }

        /// <summary>
        /// Checks whether the command can be executed.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for checking the command.
        /// </param>
        /// <returns>
        /// True if the command can be executed; otherwise, False.
        /// </returns>
        protected internal bool RunWithoutDebuggerCanExecute(object parameter)
        {
            if (!mWorkspaceIndexService.IsOpen())
            {
                return false;
            }

            return RunWithoutDebuggerVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Executes the command for changing the selected item.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for executing the command.
        /// </param>
        protected internal void SelectedItemChangedExecute(object parameter)
        {
            if (parameter == null)
            {
                // Clears the old item's IsSelected flag as well as the selection.
                if (SelectedFile != null)
                {
                    SelectedFile.IsSelected = false;
                }

                SelectedFile = null;
                return;
            }

            WorkspaceItemModel file;

            // Accepts the item itself or the tree's selection-changed arguments. A NewValue that
            // is not a WorkspaceItemModel clears the selection, and any other parameter type
            // throws.
            if (parameter is WorkspaceItemModel)
            {
                file = (WorkspaceItemModel)parameter;
            }
            else if (parameter is RoutedPropertyChangedEventArgs<object>)
            {
                file = (parameter as RoutedPropertyChangedEventArgs<object>).NewValue as WorkspaceItemModel;
            }
            else
            {
                throw new ArgumentException(string.Format("{0} must be of {1} type.", nameof(parameter), typeof(RoutedPropertyChangedEventArgs<object>)));
            }

            SelectedFile = file;
        }

        /// <summary>
        /// Executes the command for changing the selected item.
        /// </summary>
        /// <param name="parameter">
        /// Parameter for executing the command.
        /// </param>
        protected internal void WorkspaceSelectedExecute(object parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            // An item parameter means an item was clicked, not the workspace. Any other non-null
            // value clears the selection.
            if (parameter is WorkspaceItemModel)
            {
                // Not a workspace deselect
                return;
            }

            if (SelectedFile != null)
            {
                SelectedFile.IsSelected = false;
            }

            SelectedFile = null;
        }

        /// <summary>
        /// Filters the item in <see cref="Files" /> collection
        /// </summary>
        /// <param name="argument">Current item being filtered</param>
        /// <returns>True if item should be visible, False otherwise</returns>
        protected internal bool OnFilter(object argument)
        {
            WorkspaceItemModel item = argument as WorkspaceItemModel;
            if (item == null)
            {
                // The view holds only WorkspaceItemModel items, so anything else throws.
                throw new ArgumentException(string.Format("{0} must be of {1} type.", "Item", typeof(WorkspaceItemModel)));
            }

            // reset initial value
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                // A blank search resets the whole subtree to visible. The view calls this filter
                // only for top-level items; children are hidden through IsVisible.
                ShowItems(item);
                return true;
            }

            return FilterItems(item);
        }

        /// <summary>
        /// Filters items and sub items based on <see cref="SearchText"/>
        /// </summary>
        /// <param name="item">Workspace item to filter</param>
        /// <returns>True if one item matched</returns>
        protected internal bool FilterItems(WorkspaceItemModel item)
        {
            // check if item matched
            bool viewItem = item.Name != null && item.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0;

            // A name match shows the whole subtree, so searching for a folder's name reveals all
            // its contents even if none of them match.
            if (viewItem)
            {
                // if it does, show every sub item
                ShowItems(item);
                return true;
            }

            bool subMatch = false;

            item.Items.ForEach(i =>
            {
                // FilterItems is called before the OR so that every child is visited and has
                // IsVisible set. With the operands swapped, children after the first match would
                // be skipped and keep their old visibility.
                subMatch = FilterItems(i) || subMatch;
            });

            viewItem = subMatch;

            // if a sub item is visible, expand directory
            if (viewItem)
            {
                // Ancestors of a match are forced open. Folders without a match are hidden, not
                // collapsed, so their IsExpanded is left as it was.
                item.IsExpanded = true;
            }

            item.IsVisible = viewItem;

            return viewItem;
        }

        /// <summary>
        /// Makes every subitem visible
        /// </summary>
        /// <param name="item"></param>
        protected internal void ShowItems(WorkspaceItemModel item)
        {
            item.IsVisible = true;
            // With a blank or short search every container is collapsed. Example: "ab" collapses,
            // "abc" expands. Clearing the search therefore collapses the whole tree.
            item.IsExpanded = item.IsContainer && ShouldExpandDirectories;
            item.Items.ForEach(ShowItems);
        }

        /// <summary>
        /// Executes the command that expands all the items.
        /// </summary>
        protected internal void ExpandAllExecute(object obj)
        {
            ExpandCollapseAllItems(true);
        }

        /// <summary>
        /// Executes the command that collapses all the items.
        /// </summary>
        /// <param name="obj">The object.</param>
        protected internal void CollapseAllExecute(object obj)
        {
            ExpandCollapseAllItems(false);
        }

        /// <summary>
        /// Checks whether the command can be executed.
        /// </summary>
        /// <param name="arg">Parameter for checking the command.</param>
        /// <returns>
        /// True if the command can be executed; otherwise, False.
        /// </returns>
        protected internal bool ExpandThisCanExecute(object arg)
        {
            return ExpandCollapseThisVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Executes the command that expands a directory and all its sub item.
        /// </summary>
        protected internal void ExpandThisExecute(object obj)
        {
            ExpandItemRecursively(SelectedFile);
        }

        /// <summary>
        /// Checks whether the command can be executed.
        /// </summary>
        /// <param name="arg">Parameter for checking the command.</param>
        /// <returns>
        /// True if the command can be executed; otherwise, False.
        /// </returns>
        protected internal bool CollapseThisCanExecute(object arg)
        {
            return ExpandCollapseThisVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Executes the command that collapses a directory and all its sub items.
        /// </summary>
        /// <param name="obj"></param>
        protected internal void CollapseThisExecute(object obj)
        {
            CollapseItemRecursively(SelectedFile);
        }

        /// <summary>
        /// Executes the command to edit message manifest
        /// </summary>
        /// <param name="obj">parameter for executing the command</param>
        protected internal void EditMessageManifestExecute(object obj)
        {
            mMessageManifestDialogService.ShowMessageManifestDialog(out object addedFileModel);
        }

        /// <summary>
        /// Executes the command to show project properties
        /// </summary>
        /// <param name="obj">parameter for executing the command</param>
        protected internal void ProjectPropertiesExecute(object obj)
        {
            // Sends the workspace model itself as the selection. SelectedFile is left unchanged.
            Subscription.Subscribers.ForEach(s => s.NotifyWorkspaceSelectionChanged(mWorkspaceService.Model));
        }

        /// <summary>
        /// Executes the command to show environment selection
        /// </summary>
        /// <param name="parameters"> <see cref="Func"/> to call to get the required properties</param>
        protected internal void SelectEnvironmentExecute(object parameters)
        {
            if (!(parameters is Func<Rect>))
            {
                throw new ArgumentException("parameter is not a Func<Rect>", nameof(parameters));
            }
            Func<Rect> func = parameters as Func<Rect>;
            // The rectangle is computed when the command runs. The dialog position uses its right
            // and bottom edges truncated to whole numbers, e.g. Right 120.7 gives 120.
            Rect bounds = func.Invoke();

            ActiveEnvironmentName = mEnvironmentSelectionService.ShowEnvironmentSelectionDialog((int)bounds.Right, (int)bounds.Bottom);
        }

        /// <summary>
        /// Checks whether the command can be executed.
        /// </summary>
        /// <param name="parameters">Parameter for checking the command.</param>
        /// <returns>
        /// True if the command can be executed; otherwise, False.
        /// </returns>
        protected internal bool UpdateAvailableCanExecute(object parameters)
        {
            return parameters is WorkspaceItemModel;
        }

        /// <summary>
        /// Executes the command for expanding the whole available update tree
        /// </summary>
        /// <param name="parameters">Parameter for executing the command. (WorkspaceItemModel)</param>
        protected internal void UpdateAvailableExecute(object parameters)
        {
            // Only this item is expanded; its descendants keep their state.
            WorkspaceItemModel model = (WorkspaceItemModel)parameters;
            model.IsExpanded = true;
        }

        /// <summary>
        /// Expands or collapses all the directories in the workspace
        /// </summary>
        /// <param name="isExpand">
        /// if true, expands all the directories
        /// if false, collapses all the directories
        /// </param>
        protected internal void ExpandCollapseAllItems(bool isExpand)
        {
            // Enumerating the view yields only top-level items that pass the filter, so hidden
            // top-level items are left as they are.
            foreach (WorkspaceItemModel item in Files)
            {
                if (isExpand)
                {
                    ExpandItemRecursively(item);
                }
                else
                {
                    CollapseItemRecursively(item);
                }
            }
        }

        /// <summary>
        /// Expands a directory and all of its descendants
        /// </summary>
        /// <param name="item"></param>
        protected internal void ExpandItemRecursively(WorkspaceItemModel item)
        {
            // Leaves are skipped, so items without children never get IsExpanded set. A parent
            // opens before its children.
            if (item == null || item.Items.Count == 0)
            {
                return;
            }

            item.IsExpanded = true;

            item.Items.ForEach(eachItem =>
            {
                ExpandItemRecursively(eachItem);
            });
        }

        /// <summary>
        /// Collapses a directory and all its descendants
        /// </summary>
        /// <param name="item"></param>
        protected internal void CollapseItemRecursively(WorkspaceItemModel item)
        {
            if (item == null || item.Items.Count == 0)
            {
                return;
            }

            // Children are collapsed before their parent, depth first.
            item.Items.ForEach(eachItem =>
            {
                CollapseItemRecursively(eachItem);
            });

            item.IsExpanded = false;
        }

        /// <summary>
        /// Updates Tree View with the new available environment.
        /// </summary>
        /// <param name="path"></param>
        protected internal void UpdateEnvironmentAvailability(string path)
        {
            // The new file is added to the model and the view refreshed, so the current search
            // filter applies to it.
            mWorkspaceService.AddItem(path, ItemType.File);
            RefreshView();
        }

        /// <summary>
        /// Returns the file type string.
        /// </summary>
        /// <param name="item"></param>
        protected internal string GetContainerTypeLabel(IWorkspaceItem item)
        {
            // The label comes from the container file that holds the path, else from a container
            // parent, else from the item's own path. The file id output is unused.
            string itemPath = item.Path;
            FileInformation container = mWorkspaceContainerService.GetContainerFileByPath(itemPath);
            if (container != null)
            {
                itemPath = container.Path;
            } else if (item.Parent != null && item.Parent.IsContainer)
            {
                itemPath = item.Parent.Path;
            }

            mCapabilitiesService.GetFileTypeInfo(itemPath, out var fileId, out var fileType);

            return fileType;
        }

        /// <summary>
        /// Raises the event for updating the commands.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void UpdateCommands()
        {
            // Asks WPF to re-evaluate CanExecute for commands tied to
            // CommandManager.RequerySuggested. The re-evaluation is queued, not immediate.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Called when the shell state has changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void StateChangeService_StateChanged(object sender, StateChangeEventArgs e)
        {
            // The selection is cleared through the setter so subscribers are notified. Commands
            // are not requeried on this path.
            if (e.CurrentState == ShellState.NoWorkspace)
            {
                SelectedFile = null;
            }

            UpdateVisibility(false);
        }

        /// <summary>
        /// Called when the workspace file is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="WorkspaceChangeEventArgs" /> instance containing the event data.</param>
        private void WorkspaceMonitorService_WorkspaceFileChanged(object sender, WorkspaceChangeEventArgs e)
        {
            // Only newly created files with the environment extension are handled. Changes,
            // deletions and other extensions are ignored here.
            if (e.Type == FileChangeType.Created && Path.GetExtension(e.Path).Equals(mEnvironmentExtension, StringComparison.OrdinalIgnoreCase))
            {
                UpdateEnvironmentAvailability(e.Path);
            }
        }

        /// <summary>
        /// Updates the UI visibility.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void UpdateVisibility(bool updateCommands)
        {
            // Callers that change state read by CanExecute pass true. The shell state handler
            // passes false.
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
            RaisePropertyChanged(nameof(RunVisibility));
            RaisePropertyChanged(nameof(StopVisibility));
            RaisePropertyChanged(nameof(DebuggerVisibility));
            RaisePropertyChanged(nameof(RunContinueText));
            RaisePropertyChanged(nameof(RunContinueVisibility));
            RaisePropertyChanged(nameof(RunWithoutDebuggerVisibility));
            RaisePropertyChanged(nameof(ExpandCollapseThisVisibility));
            RaisePropertyChanged(nameof(OpenVisibility));
            RaisePropertyChanged(nameof(SelectedFilePath));
            RaisePropertyChanged(nameof(DeployAssetVisibility));
            RaisePropertyChanged(nameof(ApplicationMethodText));
            RaisePropertyChanged(nameof(ApplicationFormText));
            RaisePropertyChanged(nameof(StepBackVisibility));
        }

        /// <summary>
        /// Refreshes the collection of files.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void RefreshView()
        {
            (mFiles as CollectionView)?.Refresh();
        }

        /// <summary>
        /// Updates the global container availability from the workspace file index.
        /// </summary>
        private void UpdateGlobalContainerAvailability()
        {
            var files = mWorkspaceIndexService.GetAllFiles();

            // One file with the shared designer extension anywhere in the index sets the flag. A
            // null list counts as none.
            GlobalContainerAvailable = files != null && files.Any(
                f => Path.GetExtension(f.Path).Equals(mGlobalsExtension, StringComparison.OrdinalIgnoreCase));

            // Raised here because the auto-property setter raises no event of its own.
            RaisePropertyChanged(nameof(AddContainerVisibility));
        }

        /// <summary>
        /// Updates the asset global container availability from the workspace file index.
        /// </summary>
        /// <param name="raisePropertyChanged">
        /// Indicates whether a property changed event should be raised.
        /// </param>
        private void UpdateAssetGlobalContainerAvailability(bool raisePropertyChanged)
        {
            // Only the direct children of the selected item are checked, not the index. With
            // nothing selected the flag is false.
            var files = this.SelectedFile != null
                ? this.SelectedFile.Items.Select(f => f.Path)
                : Enumerable.Empty<string>();

            AssetGlobalContainerAvailable = files.Any(
                f => Path.GetExtension(f).Equals(mAssetGlobalsExtension, StringComparison.OrdinalIgnoreCase));

            // Callers that raise AddAssetContainerVisibility themselves pass false.
            if (raisePropertyChanged)
            {
                RaisePropertyChanged(nameof(AddAssetContainerVisibility));
            }
        }

        private void UpdateEnvironmentOverridesAvailability()
        {
            var files = mWorkspaceIndexService.GetAllFiles();

            // Same rule as for the shared container: one matching file anywhere in the index sets
            // the flag.
            EnvironmentOverridesAvailable = files != null && files.Any(
                f => Path.GetExtension(f.Path).Equals(mEnvironmentExtension, StringComparison.OrdinalIgnoreCase));

            RaisePropertyChanged(nameof(AddEnvironmentOverridesVisibility));
        }

        /// <summary>
        /// Called when the debugger state has changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void DebuggerService_StateChanged(object sender, DebuggerStateChangeEventArg e)
        {
            // The window state is saved when the debugger leaves Idle and restored when it
            // returns. Moves between non-idle states, such as Paused to Stepping, do neither, so
            // each save pairs with one restore.
            if (e.CurrentState != DebuggerState.Idle &&
                e.OriginalState == DebuggerState.Idle)
            {
                // save the main window state
                mMainWindowService.SaveState();
            }
            else if (e.CurrentState == DebuggerState.Idle &&
                e.OriginalState != DebuggerState.Idle)
            {
                // restore the main window state
                mMainWindowService.RestoreState();
            }
        }

        /// <summary>
        /// Sets the Active Environment Name as per the active environment
        /// </summary>
        private void EnvironmentSelectionService_ActiveEnvironmentChanged(object sender, EventArgs e)
        {
            ActiveEnvironmentName = mEnvironmentSelectionService.GetActiveEnvironmentName();
        }

        /// <summary>
        /// Called when the workspace banner visibility is changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="isVisible">Indicates whether the banner is visible.</param>
        private void WorkspaceServiceVisibilityChanged(object sender, bool isVisible)
        {
            IsBannerVisible = isVisible;
        }

        /// <summary>
        /// Called when the workspace banner content is changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="banner">The banner model.</param>
        private void WorkspaceServiceContentChanged(object sender, BannerModel banner)
        {
            BannerModel = banner;
        }

        /// <summary>
        /// Determines whether a drag and drop operation 
        /// should be performed.
        /// </summary>
        /// <returns>
        /// True if the drag operation can be performed; otherwise, False.
        /// </returns>
        public bool CanDragData()        
        {
            // Dragging uses the item held in FileToSelect. Without one there is nothing to drag.
            if (FileToSelect == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called on a drag and drop operation to get the dragged data.
        /// </summary>
        /// <param name="format">
        /// The format of the data.
        /// </param>
        /// <param name="data">
        /// The data to be transferred.
        /// </param>
        public void GetData(out string format, out object data)
        {
            // This format key must match the one read in CanDropData and DropData.
            format = "PROJECT_EXPLORER";
            data = FileToSelect;
        }

        /// <summary>
        /// Determines whether a drag and drop operation can be performed.
        /// </summary>
        /// <param name="dataContext">
        /// The target data context.
        /// </param>
        /// <param name="data">
        /// The drag data to drop.
        /// </param>
        /// <returns>
        /// True if the drop operation can be performed; otherwise, False.
        /// </returns>
        public bool CanDropData(object dataContext, object data)
        {
            DataObject dataObject = data as DataObject;

            if (dataObject == null || dataContext == null)
            {
                return false;
            }

            // Only data stored under this tree's format key is accepted.
            var draggedItem = dataObject.GetData("PROJECT_EXPLORER") as WorkspaceItemModel;

            if (draggedItem == null)
            {
                return false;
            }

            if (!mCapabilitiesService.SupportsDragAndDrop(draggedItem.Path))
            {
                return false;
            }

            // Items marked drop-only may receive drops but cannot be dragged themselves.
            if (mCapabilitiesService.SupportsDropOnly(draggedItem.Path))
            {
                return false;
            }

            if (mWorkspaceSpecialPathService.IsUnderSpecialPath(draggedItem.Path))
            {
                return false;
            }

            // Captured before the target is adjusted. It is compared below to reject drops that
            // would leave the item where it is.
            IWorkspaceItem oldParent = draggedItem.Parent;

            // Update dataContext if viewModel is child.
            if (dataContext != draggedItem)
            {
                var draggedContext = dataContext as WorkspaceItemModel;
                if (draggedContext != null && draggedContext.ImmutableItemType == ItemType.File)
                {
                    dataContext = draggedContext.Parent;
                }
            }

            var item = dataContext as WorkspaceItemModel;

            // When dragging onto another item.
            if (item != null)
            {
                if (draggedItem == item)
                {
                    return false;
                }

                // We can't drag onto another app.
                if (!mCapabilitiesService.SupportsDragAndDrop(item.Path))
                {
                    return false;
                }

                // we can't drag anything into something under special paths
                // (e.g. .pegabin files)
                if (mWorkspaceSpecialPathService.IsUnderSpecialPath(item.Path))
                {
                    return false;
                }

                // Check if its a valid drop
                if (draggedItem.IsFile && item.ItemType == ItemType.FileContainer &&
                    !mCapabilitiesService.SupportsContainerChild(item.Path, draggedItem.Path))
                {
                    return false;
                }

                // Dropping onto the current parent would move nothing, so it is refused.
                if (oldParent == item)
                {
                    return false;
                }

                // Rejects dropping a folder into one of its own descendants at any depth, which
                // would make the folder its own ancestor.
                if (draggedItem.Items.Flatten(i => i.Items).Contains(item))
                {
                    return false;
                }

                // A target child with the same name blocks the drop. Names are compared without
                // regard to case, so "Main" and "main" clash.
                if (item.Items.Any(i => string.Equals(i.Name, draggedItem.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    return false;
                }

                return true;
            }
            else if (dataContext is WorkspaceViewModel || dataContext is WorkspaceModel)
            {
                // The root accepts the drop only when the item is not already at top level and no
                // top-level item shares its name, ignoring case.
                if (oldParent == mWorkspaceService.Model)
                {
                    return false;
                }

                if (mWorkspaceService.Model.Items.Any(i => string.Equals(i.Name, draggedItem.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    return false;
                }

                return true;
            }
            else
            {
                // Any other target type is refused and logged, so unexpected contexts show up in
                // the log.
                mLogger.LogWarning<WorkspaceViewModel>(ShellLoggerConsts.SHELL, $"Unknown drag and drop data context: {dataContext}");
                return false;
            }
        }

        /// <summary>
        /// Called on a drag and drop operation to set the dropped data.
        /// </summary>
        /// <param name="dataContext">
        /// The target data context.
        /// </param>
        /// <param name="data">
        /// The data to be transferred.
        /// </param>
        public void DropData(object dataContext, object data)
        {
            DataObject dataObject = data as DataObject;

            if (dataObject == null || dataContext == null)
            {
                return;
            }

            WorkspaceItemModel draggedItem = dataObject.GetData("PROJECT_EXPLORER") as WorkspaceItemModel;

            if (draggedItem == null)
            {
                return;
            }

            // Close before moving.
            if (draggedItem.ImmutableItemType == ItemType.File && mDesignerIndexService.IsDesignerOpen(draggedItem.Info.Id))
            {
                if (!mDesignerService.Close(draggedItem.Info.Path, true))
                {
                    return;
                }
            }

            string newPath;

            var item = dataContext as WorkspaceItemModel;

            if (item != null)
            {
                // The destination depends on the target kind. Files and file containers are
                // themselves files, so the item lands in the directory that holds them. Folders
                // receive the item inside them.
                switch (item.ImmutableItemType)
                {
                    case ItemType.File:
                        if (item.Parent.IsFile)
                        {
                            // This is for editors opened by double-clicking a rule for a class.
                            // Replace current item with dragged item.
                            newPath = Path.Combine(Path.GetDirectoryName(item.Parent.Path), draggedItem.ImmutableFileName);
                        }
                        else
                        {
                            newPath = Path.Combine(item.Parent.Path, draggedItem.ImmutableFileName);
                        }
                        break;

                    case ItemType.FileContainer:
                        // Example: container "C:\proj\box.c" and dragged file "x.f" give
                        // "C:\proj\x.f".
                        newPath = Path.Combine(Path.GetDirectoryName(item.ImmutablePath), draggedItem.ImmutableFileName);
                        break;

                    default:
                        // Example: folder "C:\proj\lib" and dragged file "x.f" give
                        // "C:\proj\lib\x.f".
                        newPath = Path.Combine(item.ImmutablePath, draggedItem.ImmutableFileName);
                        break;
                };
            }
            else if (dataContext is WorkspaceViewModel)
            {
                // Clearing item makes destParentDir fall back to the workspace directory. It also
                // keeps the container test at the end from reading a target.
                item = null;
                // At the root the item goes beside the workspace file. Example: "C:\proj\p.w" and
                // "x.f" give "C:\proj\x.f".
                newPath = Path.Combine(Path.GetDirectoryName(mWorkspaceService.WorkspaceFile), draggedItem.ImmutableFileName);
            }
            else
            {
                return;
            }

            // This is the directory passed to CanMove. For a file container it is the container's
            // own path, not the directory that newPath is built in.
            var destParentDir = (item == null) ? Path.GetDirectoryName(mWorkspaceService.WorkspaceFile) : item.Path;

            // Validate move.
            var allItems = draggedItem.Items.Flatten(i => i.Items).ToList();

            // The flattened children may not include the dragged item, so it is put first. The
            // check keeps it from appearing twice.
            if (!allItems.Contains(draggedItem))
            {
                allItems.Insert(0, draggedItem);
            }

            // Every item in the subtree must pass CanMove before MoveItem runs. One refusal
            // cancels the whole move, and nothing is moved.
            foreach (var i in allItems)
            {
                if (!mWorkspaceService.CanMove(i.Path, destParentDir))
                {
                    return;
                }
            }

            // Read before MoveItem, because the move can give the item a new parent. Afterwards
            // only the new parent can be seen.
            var wasInFileContainer = draggedItem.Parent.IsContainer;

            mWorkspaceService.MoveItem(draggedItem, newPath);
            draggedItem.IsSelected = true;

            if (draggedItem.Info != null)
            {
                // The index is told about the file when it leaves a container, enters one, or is
                // dropped on one. Plain folder-to-folder moves skip this.
                if (wasInFileContainer || draggedItem.Parent.IsContainer || (item != null && item.IsContainer))
                {
                    mWorkspaceIndexService.NotifyFileChanged(draggedItem.Info.Path);
                }
            }
        }

        /// <summary>
        /// Releases the view and the environment and banner handlers, which NotifyWorkspaceClosed
        /// leaves in place. The fields are nulled, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (mFiles != null)
            {
                mFiles.Dispose();
                mFiles = null;
            }

            if (mEnvironmentSelectionService != null)
            {
                mEnvironmentSelectionService.ActiveEnvironmentChanged -= EnvironmentSelectionService_ActiveEnvironmentChanged;
                mEnvironmentSelectionService = null;
            }

            if (mWorkspaceBannerService != null)
            {
                mWorkspaceBannerService.VisibilityChanged -= WorkspaceServiceVisibilityChanged;
                mWorkspaceBannerService.ContentChanged -= WorkspaceServiceContentChanged;
                mWorkspaceBannerService = null;
            }
        }
    }
}
