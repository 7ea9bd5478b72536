using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.Logger;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.Workspace;

namespace Torrovio.Studio.ViewModels
{
    /// <summary>
    /// Defines the Explorers' MVVM Model.
    /// </summary>
    public class WorkspaceViewModel : AddCommandsViewModelBase, IDisposable
    {
        #region Fields

        /// <summary>
        /// Backing field for SelectedExplorer
        /// </summary>
        private ExplorerInfo mSelectedExplorer;

        /// <summary>
        /// Backing field for Explorers
        /// </summary>
        private ObservableCollection<ExplorerInfo> mExplorers;

        /// <summary>
        /// The DebuggerService.
        /// </summary>
        private IDebuggerService mDebuggerService;

        /// <summary>
        /// Not readonly: Dispose unsubscribes from it and sets it to null.
        /// </summary>
        private IWorkspaceMonitorService mWorkspaceMonitorService;

        private readonly IMainWindowService mMainWindowService;

        private readonly ICommandManagerService mCommandManagerService;

        private readonly IVerifyChecksumService mVerifyChecksumService;

        /// <summary>
        /// Not readonly: Dispose unsubscribes from it and sets it to null.
        /// </summary>
        private IExplorerContentProvider mExplorerContentProvider;

        /// <summary>
        /// Left at the enum default, which is Visible, so project properties show until an explorer
        /// selection hides them.
        /// </summary>
        private Visibility mProjectPropertiesVisibility;

        /// <summary>
        /// Starts collapsed; ShowAICommand toggles it.
        /// </summary>
        private Visibility mAIVisibility = Visibility.Collapsed;

        #endregion Fields

        /// <summary>
		/// Initializes a new instance of the <see cref="WorkspaceViewModel"/> class.
		/// </summary>
        [ExcludeFromCodeCoverage]
        public WorkspaceViewModel()
        {

        }
        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspaceViewModel"/> class.
        /// </summary>
        /// <param name="diContainer">The dependency injection container.</param>
        /// <param name="commandFactory">The command factory.</param>
        /// <param name="workspaceService">The workspace service.</param>
        /// <param name="capabilitiesService">The capabilities service.</param>
        /// <param name="stateChangeService">The state change service.</param>
        /// <param name="debuggerService">The debugger service.</param>
        /// <param name="workspaceIndexService">The workspace index service.</param>
        /// <param name="workspaceMonitorService">The workspace monitor service.</param>
        /// <param name="workspaceItemCreator">The workspace item creator.</param>
        /// <param name="subscription">The workspace selection events subscription.</param>
        /// <param name="deploymentService">Gets the deployment service</param>
        /// <param name="workspaceContainerService">The workspace container service.</param>
        /// <param name="templateService">The template service.</param>
        /// <param name="mainWindowService">The main window service.</param>
        public WorkspaceViewModel(IDIContainer diContainer,
			ICommandFactory commandFactory,
            IWorkspaceService workspaceService,
            ICapabilitiesService capabilitiesService,
            IStateChangeService stateChangeService,
            IDebuggerService debuggerService,
            IWorkspaceIndexService workspaceIndexService,
            IWorkspaceMonitorService workspaceMonitorService,
            IWorkspaceItemCreator workspaceItemCreator,
            ISubscriberService<IWorkspaceSelectionEvents> subscription,
            IWorkspaceCommandService workspaceCommandService,
            IDeploymentService deploymentService,
            IWorkspaceContainerService workspaceContainerService,
            ITemplateService templateService,
            IMainWindowService mainWindowService,
			IExplorerContentProvider explorerContentProvider,
            IWorkspaceItemService workspaceItemService,
            ICommandManagerService commandManagerService,
            IVerifyChecksumService verifyChecksumService
			)
            : base(
                  diContainer,
                  commandFactory,
                  workspaceItemCreator,
                  capabilitiesService,
                  workspaceService,
                  workspaceContainerService,
                  workspaceIndexService,
                  stateChangeService,
                  workspaceCommandService,
                  deploymentService,
                  templateService,
                  subscription,
                  workspaceItemService,
                  commandManagerService)
        {
            // Fields not declared in this class are inherited; they are assigned from the same
            // arguments passed to the base constructor.
            mWorkspaceService = workspaceService;
            mCapabilitiesService = capabilitiesService;
            mStateChangeService = stateChangeService;
            mDebuggerService = debuggerService;
            mWorkspaceIndexService = workspaceIndexService;
            mWorkspaceMonitorService = workspaceMonitorService;
            mWorkspaceItemCreator = workspaceItemCreator;
            mWorkspaceCommandService = workspaceCommandService;
            mDeploymentService = deploymentService;
            mWorkspaceContainerService = workspaceContainerService;
            mMainWindowService = mainWindowService;
            mExplorerContentProvider = explorerContentProvider;
            mCommandManagerService = commandManagerService;
            mVerifyChecksumService = verifyChecksumService;
            mSubscription = subscription;

            // ProjectProperties, Loaded, ShowAI and VerifyChecksums get no can-execute delegate;
            // only the run, stop, step and explorer-selection commands are gated here.
            RunCommand = commandFactory.CreateCommand(RunExecute, RunCanExecute);
            StopCommand = commandFactory.CreateCommand(StopExecute, StopCanExecute);
            StepIntoCommand = commandFactory.CreateCommand(StepIntoExecute, StepIntoCanExecute);
            StepOutCommand = commandFactory.CreateCommand(StepOutExecute, StepOutCanExecute);
            StepOverCommand = commandFactory.CreateCommand(StepOverExecute, StepOverCanExecute);
            StepBackCommand = commandFactory.CreateCommand(StepBackExecute, StepBackCanExecute);
            RunContinueCommand = commandFactory.CreateCommand(RunContinueExecute, RunContinueCanExecute);
            RunWithoutDebuggerCommand = commandFactory.CreateCommand(RunWithoutDebuggerExecute, RunWithoutDebuggerCanExecute);
            ProjectPropertiesCommand = commandFactory.CreateCommand(ProjectPropertiesExecute);
            LoadedCommand = commandFactory.CreateCommand(LoadExecute);
            ExplorerSelectionChangedCommand = commandFactory.CreateCommand(ExplorerSelectionChangedExecute, ExplorerSelectionChangedCanExecute);
            ShowAICommand = commandFactory.CreateCommand(ShowAICommandExecute);
            VerifyChecksums = commandFactory.CreateCommand(VerifyChecksumsExecute);

            // The state service may be null; the visibility getters below treat a null service as
            // showing the control.
            if (mStateChangeService != null)
            {
                // This handler, the monitor, debugger, index and content provider handlers are
                // removed in Dispose.
                mStateChangeService.StateChanged += StateChangeService_StateChanged;
            }

            // The monitor, index and content provider services are subscribed without null checks,
            // so they must be supplied.
            mWorkspaceMonitorService.WorkspaceFileChanged += WorkspaceMonitorService_WorkspaceFileChanged;

            mWorkspaceIndexService.FileSelected += WorkspaceIndexService_FileSelected;

            mExplorerContentProvider.SelectionChanged += ExplorerContentProvider_SelectionChanged;

            // The debugger is optional here; without it the getters show the debug controls and
            // treat the debugger as paused.
            if (mDebuggerService != null)
            {
                mDebuggerService.StateChanged += DebuggerService_StateChanged;
            }

        }

        #region Properties

        #region Command properties

        /// <summary>
        /// Gets the Step Into command.
        /// </summary>
        public ICommand StepIntoCommand { get; private set; }

        /// <summary>
        /// Gets the Step Out command.
        /// </summary>
        public ICommand StepOutCommand { get; private set; }

        /// <summary>
        /// Gets the Step Over command.
        /// </summary>
        public ICommand StepOverCommand { get; private set; }

        /// <summary>
        /// Gets the Step Back command.
        /// </summary>
        public ICommand StepBackCommand { get; private set; }

        /// <summary>
        /// Gets the Run Continue command.
        /// </summary>
        public ICommand RunContinueCommand { get; private set; }

        /// <summary>
        /// Gets the Run Without Debugger command.
        /// </summary>
        public ICommand RunWithoutDebuggerCommand { get; private set; }

        /// <summary>
        /// Gets the project properties command.
        /// </summary>
        public ICommand ProjectPropertiesCommand { get; }

		/// <summary>
		/// Gets or sets the loaded command.
		/// </summary>
		public ICommand LoadedCommand { get; set; }

        /// <summary>
		/// Gets the selection changed command.
		/// </summary>
		public ICommand ExplorerSelectionChangedCommand { get; set; }

        /// <summary>
        /// Gets or sets the command for the show ai command
        /// </summary>
        public ICommand ShowAICommand { get; set; }

        /// <summary>
        /// Gets or sets the command for the verify checksum command
        /// </summary>
        public ICommand VerifyChecksums { get; set; }

        /// <summary>
        /// Gets or sets the AI Visibility
        /// </summary>
        public Visibility AIVisibility
        {
            get
            {
                return mAIVisibility;
            }

            set
            {
                // Compares first so PropertyChanged is raised only when the value actually
                // changes.
                if (AIVisibility == value)
                {
                    return;
                }

                mAIVisibility = value;
                RaisePropertyChanged("AIVisibility");
            }
        }

        #endregion Command properties

        #region Visibility Properties

        /// <summary>
        /// Gets a value indicating whether the DebuggerPaused is visible or not.
        /// </summary>
        public Visibility DebuggerPausedVisibility
        {
            get
            {
                // A null debugger counts as paused, so the step commands stay enabled when no
                // debugger is present.
                return (mDebuggerService == null || mDebuggerService.State == DebuggerState.Paused) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Run command is visible.
        /// </summary>
        public Visibility RunVisibility
        {
            get
            {
                // Run shows only in the Ready state, or when there is no state service.
                return (mStateChangeService == null || mStateChangeService.State == ShellState.Idle) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Stop command is visible.
        /// </summary>
        public Visibility StopVisibility
        {
            get
            {
                // Stop stays available both while running and while waiting for a user item to
                // execute.
                return (mStateChangeService == null || mStateChangeService.State == ShellState.Running || mStateChangeService.State == ShellState.WaitingForUserItemExecution) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Debug commands are visible.
        /// </summary>
        public Visibility DebuggerVisibility
        {
            get
            {
                // With no open workspace the debug commands are hidden whatever the debugger
                // state; a null index service skips this check.
                if (mWorkspaceIndexService is not null && !mWorkspaceIndexService.IsOpen())
                {
                    return Visibility.Collapsed;
                }

                // Both Running and Paused show the debug toolbar; Disconnected and any other state
                // hide it.
                return (mDebuggerService == null || mDebuggerService.State == DebuggerState.Running || mDebuggerService.State == DebuggerState.Paused) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the StepBack commands is visible.
        /// </summary>
        public Visibility StepBackVisibility
        {
            get
            {
                // Needs the debug toolbar visible and step-back support; unlike the other getters,
                // a null debugger hides it.
                return (DebuggerVisibility == Visibility.Visible && mDebuggerService != null && mDebuggerService.StepBackSupported) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the RunContinue commands is visible.
        /// </summary>
        public Visibility RunContinueVisibility
        {
            get
            {
                // Shown when Ready, or while the debugger is paused so the same button resumes.
                return (mStateChangeService == null || mStateChangeService.State == ShellState.Idle || mDebuggerService?.State == DebuggerState.Paused) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the RunWithoutDebugger is visible.
        /// </summary>
        public Visibility RunWithoutDebuggerVisibility
        {
            get
            {
                return (mStateChangeService == null || mStateChangeService.State == ShellState.Idle) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets or sets the visibility of application properties.
        /// </summary>
        public Visibility ProjectPropertiesVisibility
        {
            get
            {
                return mProjectPropertiesVisibility;
            }
            set
            {
                // Raises PropertyChanged on every set, even when the value is unchanged.
                mProjectPropertiesVisibility = value;
                RaisePropertyChanged("ProjectPropertiesVisibility");
            }
        }

        /// <summary>
        /// Gets the text for StartAll button.
        /// </summary>
        public string RunContinueText
        {
            get
            {
                // Shows "Continue" only while waiting for user item execution; every other state
                // and a null service show "Run all".
                return mStateChangeService == null || mStateChangeService.State != ShellState.WaitingForUserItemExecution ? "Run all" : "Continue";
            }
        }

		/// <summary>
		/// Gets the name of the project.
		/// </summary>
		public string ProjectName
		{
			get { return mWorkspaceService?.Model.Name ; }
		}

        /// <summary>
        /// Gets	the list of services that expose explorers
        /// </summary>
        public ObservableCollection<ExplorerInfo> Explorers
		{
			get { return mExplorers; }
			// Private setter: LoadExecute replaces the whole collection and raises the change so
			// bindings pick up the new instance.
			private set 
			{ 
				mExplorers = value;
				RaisePropertyChanged("Explorers");
			}
		}

        /// <summary>
        /// Gets or sets the current explorer that is displayed.
        /// </summary>
        public ExplorerInfo SelectedExplorer
        {
            get
            {
                return mSelectedExplorer;
            }
            set
            {
                mSelectedExplorer = value;

                // Subscribers are told of the new explorer before PropertyChanged is raised, and
                // again on every set, even for the same explorer; a null Subscription skips them.
                Subscription?.Subscribers.ForEach(s => s.NotifyWorkspaceExplorerChanged(mSelectedExplorer), false);

                RaisePropertyChanged("SelectedExplorer");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the verify checksums command is visible.
        /// </summary>
        public Visibility VerifyChecksumsVisibility
        {
            get
            {
                // Hidden when no checksum service was supplied or the service reports itself
                // disabled.
                if (mVerifyChecksumService is null || !mVerifyChecksumService.IsEnabled())
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        #endregion Visibility Properties

        /// <summary>
        /// Gets the Run command.
        /// </summary>
        public ICommand RunCommand { get; private set; }

        /// <summary>
        /// Gets the Stop command.
        /// </summary>
        public ICommand StopCommand { get; private set; }

        #endregion Properties

        #region Public methods

        /// <inheritdoc/>
        public override void NotifyWorkspaceClosed(string workspace)
        {
            // The studio window keeps this view model for the next workspace it opens, so nothing
            // is let go here; Dispose releases the services and subscriptions.
        }

        /// <inheritdoc/>
        public override void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace)
        {
            // Only the project name depends on the workspace name, so only it is raised; the base
            // implementation is not called.
            RaisePropertyChanged("ProjectName");
        }

        #endregion Public methods

        #region Commands execution

        /// <summary>
        /// Execute loaded on page portion.
        /// </summary>
        /// <param name="parameter">Passed param (ignored).</param>
        protected internal void LoadExecute(object parameter)
        {
            // A fresh collection replaces any earlier one, so running Loaded twice does not
            // duplicate explorers.
            Explorers = [];
            Explorers.AddRange(mExplorerContentProvider.GetExplorerControls());

            // All explorers start hidden; the explorer selection handlers decide which one becomes
            // visible.
            Explorers.ForEach(e => e.IsVisible = false);

            // First throws InvalidOperationException if the provider returns no explorers.
            SelectedExplorer = Explorers.First();
        }

        /// <summary>
        /// Executes Run.
        /// </summary>
        /// <param name="parameter">Passed param.</param>
        protected internal void RunExecute(object parameter)
        {
            // Starts with debugging on; RunWithoutDebuggerExecute passes false.
            mDebuggerService.Start(true);
        }

        /// <summary>
        /// Gets a value indicating whether Run is executable.
        /// </summary>
        /// <param name="parameter">Passed param.</param>
        /// <returns>A value indicating whether can execute.</returns>
        protected internal bool RunCanExecute(object parameter)
        {
            // A closed workspace disables Run even when RunVisibility alone would allow it.
            if (!mWorkspaceIndexService.IsOpen())
            {
                return false;
            }

            return RunVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Executes Stop.
        /// </summary>
        /// <param name="parameter">Passed param.</param>
        protected internal void StopExecute(object parameter)
        {
            mDebuggerService.Stop();
        }

        /// <summary>
        /// Gets a value indicating whether Stop is executable.
        /// </summary>
        /// <param name="parameter">Passed param.</param>
        /// <returns>A value indicating whether can execute.</returns>
        protected internal bool StopCanExecute(object parameter)
        {
            // Stop is enabled whenever it is shown; no open-workspace check applies here.
            return StopVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Executes StepInto.
        /// </summary>
        /// <param name="parameter">Passed param.</param>
        protected internal void StepIntoExecute(object parameter)
        {
            mDebuggerService.StepInto();
        }

        /// <summary>
        /// Gets a value indicating whether StepInto is executable.
        /// </summary>
        /// <param name="parameter">Passed param.</param>
        /// <returns>A value indicating whether can execute.</returns>
        protected internal bool StepIntoCanExecute(object parameter)
        {
            // Step commands are enabled only while the debugger is paused, or when there is no
            // debugger.
            return DebuggerPausedVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Executes StepOut.
        /// </summary>
        /// <param name="parameter">Passed param.</param>
        protected internal void StepOutExecute(object parameter)
        {
            mDebuggerService.StepOut();
        }

        /// <summary>
        /// Gets a value indicating whether StepOut is executable.
        /// </summary>
        /// <param name="parameter">Passed param.</param>
        /// <returns>A value indicating whether can execute.</returns>
        protected internal bool StepOutCanExecute(object parameter)
        {
            return DebuggerPausedVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Executes StepOver.
        /// </summary>
        /// <param name="parameter">Passed param.</param>
        protected internal void StepOverExecute(object parameter)
        {
            mDebuggerService.StepOver();
        }

        /// <summary>
        /// Gets a value indicating whether StepOver is executable.
        /// </summary>
        /// <param name="parameter">Passed param.</param>
        /// <returns>A value indicating whether can execute.</returns>
        protected internal bool StepOverCanExecute(object parameter)
        {
            return DebuggerPausedVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Gets a value indicating whether StepBack is executable.
        /// </summary>
        /// <param name="parameter">Passed param.</param>
        /// <returns>A value indicating whether can execute.</returns>
        protected internal bool StepBackCanExecute(object parameter)
        {
            // Step back also needs debugger support; here a null debugger disables it.
            return DebuggerPausedVisibility == Visibility.Visible && (mDebuggerService?.StepBackSupported ?? false);
        }

        /// <summary>
        /// Executes StepBack.
        /// </summary>
        /// <param name="parameter">Passed param.</param>
        protected internal void StepBackExecute(object parameter)
        {
            mDebuggerService.StepBack();
        }

        /// <summary>
        /// Gets a value indicating whether RunContinue is executable.
        /// </summary>
        /// <param name="parameter">Passed param.</param>
        /// <returns>A value indicating whether can execute.</returns>
        protected internal bool RunContinueCanExecute(object parameter)
        {
            // As with Run, a closed workspace disables this command regardless of visibility.
            if (!mWorkspaceIndexService.IsOpen())
            {
                return false;
            }

            return RunContinueVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Executes RunContinue.
        /// </summary>
        /// <param name="parameter">Passed param.</param>
        protected internal void RunContinueExecute(object parameter)
        {
            switch (mDebuggerService.State)
            {
                case DebuggerState.Inactive:
                    // Only starts execution in debugging mode
                    mDebuggerService.Start(true);
                    break;

                case DebuggerState.Paused:
                    // Only continues debugging
                    mDebuggerService.Resume();
                    break;

                // Only Disconnected and Paused are handled; any other debugger state throws
                // ApplicationException.
                default:
                    throw new ApplicationException($"{nameof(mDebuggerService)} is in invalid state: {mDebuggerService.State}");
            }
        }

        /// <summary>
        /// Executes RunWithoutDebugger.
        /// </summary>
        /// <param name="parameter">Passed param.</param>
        protected internal void RunWithoutDebuggerExecute(object parameter)
        {
            mDebuggerService.Start(false);
        }

        /// <summary>
        /// Gets a value indicating whether RunWithoutDebugger is executable.
        /// </summary>
        /// <param name="parameter">Passed param.</param>
        /// <returns>A value indicating whether can execute.</returns>
        protected internal bool RunWithoutDebuggerCanExecute(object parameter)
        {
            if (!mWorkspaceIndexService.IsOpen())
            {
                return false;
            }

            return RunWithoutDebuggerVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Command that will be used to open project properties.
        /// </summary>
        /// <param name="parameter">The passed project item.</param>
        protected internal void ProjectPropertiesExecute(object parameter)
        {
            // Passing null as the file means no file is selected;
            // WorkspaceIndexService_FileSelected treats a blank file name as a request to show
            // project properties.
            Subscription.Subscribers.ForEach(s => s.NotifyWorkspaceSelectionChanged(mWorkspaceService.Model), false);
            mWorkspaceIndexService.NotifyFileSelected(null);
        }

        protected internal bool ExplorerSelectionChangedCanExecute(object parameter)
        {
            // We can always execute if there is a selection.
            return SelectedExplorer is not null;
        }

        /// <summary>
        /// Executes the explorer selected explorer changed command.
        /// </summary>
        /// <param name="parameter">Passed param.</param>
		protected internal void ExplorerSelectionChangedExecute(object parameter)
		{
            // Every explorer is hidden first, so at most one ends up visible.
            Explorers.ForEach(o => o.IsVisible = false);

            // If the selected explorer supports project properties
            // we need to hide it and show properties view instead.
            if (mExplorerContentProvider?.SupportsProjectProperties(SelectedExplorer.ExplorerType) ?? false)
            {
                // A null provider counts as not supporting properties here, so the selected
                // explorer is shown instead.
                SelectedExplorer.IsVisible = false;
                ProjectPropertiesVisibility = Visibility.Visible;
                return;
            }

            SelectedExplorer.IsVisible = true;
            ProjectPropertiesVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// This method will execute when you trigger the ShowAI command
        /// </summary>
        /// <param name="parameter">parameter to pass to command</param>
        protected internal void ShowAICommandExecute(object parameter)
        {
            // Toggles between Visible and Collapsed; a Hidden value also becomes Visible.
            if (AIVisibility == Visibility.Visible)
            {
                AIVisibility = Visibility.Collapsed;
                return;
            }

            AIVisibility = Visibility.Visible;
        }

        /// <summary>
        /// This method will trigger when validateChecksums command is called
        /// </summary>
        /// <param name="parameter">parameter to pass to command</param>
        protected internal void VerifyChecksumsExecute(object parameter)
        {
            // The command has no can-execute check; only VerifyChecksumsVisibility keeps it out of
            // reach when the service is disabled.
            mVerifyChecksumService.VerifyChecksums();
        }

        #endregion Commands execution

        #region Internal methods

        protected internal void UpdateEnvironmentAvailability(string path)
        {
            // The created file is registered with the workspace as a plain File item.
            mWorkspaceService.AddItem(path, Workspace.Models.ItemType.File);
        }

        #endregion Internal methods

        #region Private methods

        /// <summary>
        /// Helper method to update all visibilities of own and base class.
        /// </summary>
        /// <param name="updateCommands">Indicates whether commands should be updated.</param>
        protected override void UpdateVisibility(bool updateCommands)
        {
            // State changes pass false, so bound visibilities are refreshed without re-querying
            // every command.
            if (updateCommands)
            {
                mCommandManagerService.RefreshCommands();
            }

            // The visibilities must be handled
            RaisePropertyChanged(nameof(AddVisibility));
            RaisePropertyChanged(nameof(AddContainerVisibility));
            RaisePropertyChanged(nameof(AddAssetContainerVisibility));
            RaisePropertyChanged(nameof(RunVisibility));
            RaisePropertyChanged(nameof(StopVisibility));
            RaisePropertyChanged(nameof(DebuggerVisibility));
            RaisePropertyChanged(nameof(RunContinueText));
            RaisePropertyChanged(nameof(RunContinueVisibility));
            RaisePropertyChanged(nameof(RunWithoutDebuggerVisibility));
            RaisePropertyChanged(nameof(ApplicationMethodText));
            RaisePropertyChanged(nameof(ApplicationFormText));
            // StepBackVisibility depends on DebuggerVisibility, so it must be raised whenever the
            // debugger toolbar may change.
            RaisePropertyChanged(nameof(StepBackVisibility));
        }

        #endregion Private methods

        /// <summary>
        /// Removes the subscriptions; each handler is removed before its field is nulled, so a
        /// second call finds the fields null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (mStateChangeService is not null)
            {
                mStateChangeService.StateChanged -= StateChangeService_StateChanged;
                mStateChangeService = null;
            }

            if (mWorkspaceMonitorService != null)
            {
                mWorkspaceMonitorService.WorkspaceFileChanged -= WorkspaceMonitorService_WorkspaceFileChanged;
                mWorkspaceMonitorService = null;
            }

            if (mDebuggerService is not null)
            {
                mDebuggerService.StateChanged -= DebuggerService_StateChanged;
                mDebuggerService = null;
            }

            // The base lets go of its workspace events subscription in its close notification.
            base.NotifyWorkspaceClosed(null);

            if (mExplorerContentProvider != null)
            {
                mExplorerContentProvider.SelectionChanged -= ExplorerContentProvider_SelectionChanged;
                mExplorerContentProvider = null;
            }

            if (mWorkspaceIndexService is not null)
            {
                mWorkspaceIndexService.FileSelected -= WorkspaceIndexService_FileSelected;
                mWorkspaceIndexService = null;
            }
        }

        private void ExplorerContentProvider_SelectionChanged(object sender, KnownExplorerType explorerType)
        {

            // Uses SelectedExplorer, not the explorerType argument. Because the check compares
            // against false, a null provider falls through to showing properties, the opposite of
            // ExplorerSelectionChangedExecute.
            Explorers.ForEach(o => o.IsVisible = false);

            // If the selected tree item does not support properties
            // we need to display the "selected item" instead
            if (mExplorerContentProvider?.SupportsProjectProperties(SelectedExplorer.ExplorerType) == false)
            {
                SelectedExplorer.IsVisible = true;
                ProjectPropertiesVisibility = Visibility.Collapsed;
                return;
            }

            SelectedExplorer.IsVisible = false;
            ProjectPropertiesVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Called when the status changes. Updates visibility based on status change.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        [ExcludeFromCodeCoverage]
        private void StateChangeService_StateChanged(object sender, StateChangeEventArgs e)
        {
            if (e.CurrentState == ShellState.Idle)
            {
                // Reset the current tab
                SelectedFile = null;
            }

            // Passes false: shell state changes refresh bound visibilities but not command states.
            UpdateVisibility(false);
        }

        private void WorkspaceMonitorService_WorkspaceFileChanged(object sender, WorkspaceChangeEventArgs e)
        {
            // Only newly created files are handled. Path.GetExtension includes the leading dot, so
            // a file matches only if mEnvironmentExtension has the dot too; case is ignored, and
            // other extensions and change types are dropped.
            if (e.Type == FileChangeType.Created && Path.GetExtension(e.Path).Equals(mEnvironmentExtension, StringComparison.OrdinalIgnoreCase))
            {
                UpdateEnvironmentAvailability(e.Path);
            }
        }

        private void DebuggerService_StateChanged(object sender, DebuggerStateChangeEventArgs e)
        {
            // Leaving Disconnected saves the window layout and returning to it restores the
            // layout; moves between connected states, such as Running to Paused, do neither.
            if (e.CurrentState != DebuggerState.Inactive && e.OriginalState == DebuggerState.Inactive)
            {
                mMainWindowService.SaveState();
                return;
            }

            if (e.CurrentState == DebuggerState.Inactive && e.OriginalState != DebuggerState.Inactive)
            {
                mMainWindowService.RestoreState();
            }
        }

        private void WorkspaceIndexService_FileSelected(object sender, FileSelectedEventArgs args)
        {
            // Restore project properties visibility when no file is selected. 
            if (string.IsNullOrWhiteSpace(args.FileName))
            {
                // A whitespace-only name counts as no selection; a non-empty name leaves explorer
                // and properties visibility as they are.
                Explorers.ForEach(e => e.IsVisible = false);
                ProjectPropertiesVisibility = Visibility.Visible;
            }
        }
    }
}
