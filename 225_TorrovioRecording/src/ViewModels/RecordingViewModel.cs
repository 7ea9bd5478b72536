/*
 * Runs the recording dialog. It wraps an IRecordingSession, shows its step list through a
 * CollectionViewSource view, and turns each session state into button visibilities and a status
 * text. InitializeDialog must run first: it supplies the DI container that every child dialog
 * receives, and the DesignComponent that all application-dependency lookups and additions use.
 * Session events (state change, target ready, login detected, test completed) and workspace index
 * events feed handlers that update bindable properties, and Dispose detaches them again. Most
 * commands either take the selected items list or act on the view's current item, then forward the
 * work to the session. Dragging reorders steps by removing one step and reinserting it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Core.UI.DragDrop;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Recording.Models;
using Torrovio.Recording.Services;
using Torrovio.Recording.Shared;
using Torrovio.Recording.Shared.Services;
using Torrovio.Recording.UI.Views;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using RaltaRix.ApplicationFramework.AssistedSignOn;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using INotificationMessageBridge = RaltaRix.Design.INotificationMessageBridge;


namespace Torrovio.Recording.ViewModels
{
    /// <summary>
    /// Implements both the drag source and the drag target interfaces, so the same object supplies
    /// a dragged step and receives it back into its own list. Dialog initialization and disposal
    /// are handled here too.
    /// </summary>
    [Service(typeof (RecordingViewModel), ServiceType.Instance, SupportedContainers.BaseUnityContainer | SupportedContainers.StudioUnityContainer)]
    public class RecordingViewModel : BindableBase, IDialogInitializer, IDisposable,
        Torrovio.Core.UI.DragDrop.IDragDropSource, Torrovio.Core.UI.DragDrop.IDragDropTarget
    {
        #region Fields

        /// <summary>
        /// Only ever set to true inside this class: by finishing, by cancelling, and when the
        /// workspace closes.
        /// </summary>
        private bool mCloseWindow;
        
        /// <summary>
        /// Makes Dispose run once; later calls return before touching any subscription.
        /// </summary>
        private bool mDisposing;

        /// <summary>
        /// Owns the step list, the current state, the recording mode and the edit-mode marker. Many
        /// properties below only pass values through to it, so those values live in the session and
        /// not in this object.
        /// </summary>
        private readonly IRecordingSession mRecordingSession;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IDialogService mDialogService;
        private readonly IWindowManagementService mWindowManagementService;
        private readonly IHighlightStepService mHighlightStep;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        private readonly IStepInfoService mStepInfoService;
        private readonly INewFileDialogService mNewFileDialogService;
        private readonly IDesignComponentSelectionService mDesignComponentSelectionService;
        private readonly IDesignComponentDependenciesService mDesignComponentDependenciesService;
        private readonly IApplicationManager mApplicationManager;
        private readonly IMessageService mMessageService;
        /// <summary>
        /// Not injected. InitializeDialog sets it from the first argument, and it stays null until
        /// then. Every child dialog receives it both as its container and as the first element of
        /// its argument array.
        /// </summary>
        private IDIContainer mRecordingContainer;
        /// <summary>
        /// Assigned once in the constructor; its access dictionary is cleared whenever the
        /// applications are restarted.
        /// </summary>
        private IControlAccessMonitor mControlAccessMonitor;
        private readonly IStudioScopedAutomationHelper mScopedAutomationHelper;
        private readonly IExportRecordingStepsService mExportRecordingStepsService;
        private readonly INotificationMessageBridge mNotificationMessageBridge;
        private readonly IFileSupportService mFileSupportService;
        private readonly ICommandManagerService mCommandManagerService;
        /// <summary>
        /// Wraps the session's step collection to give the UI an ICollectionView with a current
        /// item. The single-step commands act on Steps.CurrentItem instead of on a command
        /// parameter.
        /// </summary>
        private CollectionViewSource mSteps;

        // Button visibility
        private Visibility mRecordButtonVisibility;
        /// <summary>
        /// These visibility fields are always assigned together by StateChanged, one layout per
        /// recording state.
        /// </summary>
        private Visibility mStopButtonVisibility;
        private Visibility mTestButtonVisibility;
        private Visibility mActionButtonVisibility;
        private Visibility mStatusTextVisibility;
        private Visibility mAddApplicationVisibility;
        private Visibility mTestingModeVisibility;
        /// <summary>
        /// StateChanged sets this to false only in Testing and to true in NoActiveSession,
        /// Recording and Paused. Starting, Generating and Stopping leave the previous value in
        /// place.
        /// </summary>
        private bool mFinishRecordingEnabled;
        /// <summary>
        /// The step being renamed inline. This is separate from the session's StepInEditMode, which
        /// marks a step only while its edit dialog is open.
        /// </summary>
        private Step mStepInEditMode;

        // Login
        private bool mIsLoginDetected;
        /// <summary>
        /// Copied from the StartIndex and EndIndex of the most recent login-detection event
        /// arguments.
        /// </summary>
        private int mLoginRegionStartOffset;
        private int mLoginRegionEndOffset;

        // Testing
        private TestStatus mTestExecutionStatus;
        /// <summary>
        /// Filled from a completed test and appended to the failure text in Status. Cleared
        /// whenever Testing starts.
        /// </summary>
        private string mTestExecutionError;
        private bool mCloseTestingButtonEnabled;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Leaves every service field null and creates no commands, so only the Steps view holds
        /// usable data on this path.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public RecordingViewModel()
        {
            // The four sample steps cover the static, control, parameter and none input types,
            // plus one output parameter, each with a single InputInfo entry.
            mSteps = new CollectionViewSource
            {
                Source = new List<Step>
                {
                    // pre-filled with sample data for Blend preview
                    new Step(0)
                    {
                        ApplicationName = "AstendCRM_WPF",
                        ControlName = "txtUserName1",
                        ActionDescription = "Set Text",
                        InputDescription = "(user01)",
                        OutputDescription = String.Empty,

                        ControlId = null,
                        Application = null,
                        MemberData = null,
                        InputInfo = new[] { new InputInfo { InputType = InputTypes.Static, ValueType = null, ParameterInfo = null, InputValue = "user01", SelectedTarget = null, MatchingTargets = new List<TargetInfo>() } },
                    },
                    new Step(1)
                    {
                        ApplicationName = "AstendCRM_WPF",
                        ControlName = "txtPassword1",
                        ActionDescription = "Set Text",
                        InputDescription = "txtUserName1 (AstendCRM_WPF)",
                        OutputDescription = String.Empty,

                        ControlId = null,
                        Application = null,
                        MemberData = null,
                        InputInfo = new[] { new InputInfo { InputType = InputTypes.Control, ValueType = null, ParameterInfo = null, InputValue = "user01", SelectedTarget = new TargetInfo("TargetId_365b9ffa-6363-4123-94ec-12c848be0f5e", null, typeof(string), null, null), MatchingTargets = new List<TargetInfo>() } },
                    },
                    new Step(2)
                    {
                        ApplicationName = "AstendCRM_WPF",
                        ControlName = "txtUserName1",
                        ActionDescription = "Set Text",
                        InputDescription = "param1",
                        OutputDescription = String.Empty,

                        ControlId = null,
                        Application = null,
                        MemberData = null,
                        InputInfo = new[] { new InputInfo { InputType = InputTypes.Parameter, ValueType = null, ParameterInfo = null, InputValue = "user01x", SelectedTarget = null, MatchingTargets = new List<TargetInfo>() } },
                    },
                    new Step(3)
                    {
                        ApplicationName = "AstendCRM_WPF",
                        ControlName = "txtUserName1",
                        ActionDescription = "Get Text",
                        InputDescription = string.Empty,
                        OutputDescription = "paramOut1",

                        ControlId = null,
                        Application = null,
                        MemberData = null,
                        InputInfo = new[] { new InputInfo { InputType = InputTypes.None } },

                        OutputInfo = new OutputInfo { OutputType = OutputTypes.Parameter, ParameterInfo = new OutputParameterInfo(ComponentIdentity.Empty, "paramOut1", "paramOut1", typeof(string)) }
                    }
                }
            };
        }

        /// <summary>
        /// Stores the services, wraps the session's steps, builds the commands, syncs the UI to the
        /// session's current state and only then subscribes to events.
        /// </summary>
        public RecordingViewModel(
            ICommandFactory commandFactory,
            IRecordingSession recordingSession,
            IComponentDictionaryService componentDictionaryService,
            IComponentInfoService componentInfoService,
            IDialogService dialogService,
            IWindowManagementService windowManagementService,
            IHighlightStepService highlightStepService,
            IWorkspaceIndexService workspaceIndexService,
            IUIThreadInvoker uIThreadInvoker,
            IStepInfoService stepInfoService,
            INewFileDialogService newFileDialogService,
            IDesignComponentSelectionService designComponentSelectionService,
            IDesignComponentDependenciesService designComponentDependenciesService,
            IApplicationManager applicationManager,
            IMessageService messageService,
            IControlAccessMonitor controlAccessMonitor,
            IStudioScopedAutomationHelper scopedAutomationHelper,
            IExportRecordingStepsService exportRecordingStepsService,
            INotificationMessageBridge notificationMessageBridge,
            IFileSupportService fileSupportService,
            ICommandManagerService commandManagerService)
        {
            mRecordingSession = recordingSession;
            mComponentDictionaryService = componentDictionaryService;
            mComponentInfoService = componentInfoService;
            mDialogService = dialogService;
            mWindowManagementService = windowManagementService;
            mHighlightStep = highlightStepService;
            mWorkspaceIndexService = workspaceIndexService;
            mUIThreadInvoker = uIThreadInvoker;
            mStepInfoService = stepInfoService;
            mNewFileDialogService = newFileDialogService;
            mDesignComponentSelectionService = designComponentSelectionService;
            mDesignComponentDependenciesService = designComponentDependenciesService;
            mApplicationManager = applicationManager;
            mMessageService = messageService;
            mControlAccessMonitor = controlAccessMonitor;
            mScopedAutomationHelper = scopedAutomationHelper;
            mExportRecordingStepsService = exportRecordingStepsService;
            mNotificationMessageBridge = notificationMessageBridge;
            mFileSupportService = fileSupportService;
            mCommandManagerService = commandManagerService;

            // Source is the session's own collection object, so the view, GetOrderedStepList and
            // DropData all work over the same list.
            mSteps = new CollectionViewSource
            {
                Source = mRecordingSession.Steps
            };

            // Commands created with a second delegate are enabled by that predicate. StateChanged
            // calls RefreshCommands after every state change so those predicates are queried
            // again.
            FinishRecordingCommand = commandFactory.CreateCommand(FinishRecordingExecute);
            CancelRecordingCommand = commandFactory.CreateCommand(CancelRecordingExecute);
            TestCommand = commandFactory.CreateCommand(TestExecute, TestCanExecute);
            StopCommand = commandFactory.CreateCommand(StopExecute);
            RecordCommand = commandFactory.CreateCommand(RecordExecute, RecordCanExecute);
            RestartCommand = commandFactory.CreateCommand(RestartExecute);
            MoveSelectedToCurrentCommand = commandFactory.CreateCommand(MoveSelectedToCurrentExecute, MoveSelectedToCurrentCanExecute);
            MoveSelectedToNewCommand = commandFactory.CreateCommand(MoveSelectedToNewExecute, MoveSelectedToNewCanExecute);
            CreateAutoLogin = commandFactory.CreateCommand(CreateAutoLoginExecute, CreateAutoLoginCanExecute);
            DeleteSelectedCommand = commandFactory.CreateCommand(DeleteSelectedExecute, DeleteSelectedCanExecute);
            TestSelectedCommand = commandFactory.CreateCommand(TestSelectedExecute, TestSelectedCanExecute);
            SelectAllCommand = commandFactory.CreateCommand(SelectAllExecute);
            StepEditCommand = commandFactory.CreateCommand(StepEditExecute, StepEditCanExecute);
            StepRenameStartCommand = commandFactory.CreateCommand(StepRenameStartExecute, StepRenameStartCanExecute);
            StepRenameCancelCommand = commandFactory.CreateCommand(StepRenameCancelExecute, StepRenameCancelCanExecute);
            StepRenameCommitCommand = commandFactory.CreateCommand(StepRenameCommitExecute, StepRenameCommitCanExecute);
            StepTestCommand = commandFactory.CreateCommand(StepTestExecute, StepTestCanExecute);
            StepHighlightCommand = commandFactory.CreateCommand(StepHighlightExecute, StepHighlightCanExecute);
            StepDeleteCommand = commandFactory.CreateCommand(StepDeleteExecute, StepDeleteCanExecute);
            AddApplicationCommand = commandFactory.CreateCommand(AddApplicationExecute);
            AddExistingApplicationCommand = commandFactory.CreateCommand(AddExistingApplicationExecute);
            ExportToWordCommand = commandFactory.CreateCommand(ExportToWord, ExportToWordCanExecute);
            IgnoreCommand = commandFactory.CreateCommand(IgnoreExecute);
            CloseTestingCommand = commandFactory.CreateCommand(CloseTestingExecute);
            AddManualStepCommand = commandFactory.CreateCommand(AddManualStepExecute);

            // Applies the state layout once up front, so the visibilities match the session even
            // if it never raises StateChanged.
            StateChanged(mRecordingSession.CurrentState);

            // Each subscription here is removed again in Dispose; add new ones to both places.
            mRecordingSession.StateChanged += RecordingSession_StateChanged;
            mRecordingSession.TargetReady += RecordingSession_TargetReady;
            mRecordingSession.LoginStepsDetected += RecordingSession_LoginStepsDetected;
            mRecordingSession.TestCompleted += RecordingSession_TestCompleted;
            mWorkspaceIndexService.Closed += OnWorkspaceClosed;
            mWorkspaceIndexService.FileAdded += WorkspaceIndexServiceOnFileUpdate;
            mWorkspaceIndexService.FileRemoved += WorkspaceIndexServiceOnFileUpdate;
        }

        #endregion Constructor

        #region IDialogInitializer

        /// <summary>
        /// Expects an object[] whose first element is an IDIContainer and whose second is the
        /// ComponentIdentity of the design component; any further elements are ignored. Each check
        /// throws before any field is assigned, so a bad call leaves the view model untouched.
        /// </summary>
        public void InitializeDialog(object arguments)
        {
            // A null value and a value that is not an object[] both take this branch.
            if (arguments == null || !(arguments is object[]))
            {
                throw new ArgumentNullException($"Invalid arguments arguments");
            }

            if (((object[])arguments).Length < 2)
            {
                throw new ArgumentException($"Insufficient arguments arguments");
            }

            if (!(((object[])arguments)[0] is IDIContainer))
            {
                throw new ArgumentException($"Not a IDIContainer arguments");
            }

            if (!(((object[])arguments)[1] is ComponentIdentity))
            {
                throw new ArgumentException($"Not a component identity arguments");
            }

            var designComponentId = (ComponentIdentity)((object[])arguments)[1];
            var context = (object[]) arguments;

            // Stored before the design component lookup, so the container is kept even when the
            // component id is not found.
            mRecordingContainer = (IDIContainer)context[0];

            // If the id is unknown, DesignComponent stays null and AddApplicationVisibility keeps
            // its default, which is Visibility.Visible (the enum's zero value).
            if (mComponentDictionaryService.TryGet(designComponentId, out IDesignComponent designComponent))
            {
                DesignComponent = designComponent;

                // The add-application button is hidden when the automation is scoped, or when the
                // design component already depends on at least one adapter application.
                AddApplicationVisibility = mScopedAutomationHelper.IsScoped(designComponentId.ToString()) || GetApplicationDependencies().Any()
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            }
        }

        #endregion IDialogInitializer

        #region Properties

        /// <summary>
        /// Computed on every read with no backing field, which is why StateChanged and the
        /// test-completed handler raise its change by hand. For example, state Testing with
        /// TestExecutionStatus Failed and error "timeout" gives "Testing failed. timeout". A
        /// TestStatus value not listed under Testing gives an empty string.
        /// </summary>
        public string Status
        {
            get
            {
                string status = String.Empty;

                switch (CurrentState)
                {
                    case RecordingState.NoActiveSession:
                        status = String.Empty;
                        break;
                    case RecordingState.Starting:
                        status = "Application starting up...";
                        break;
                    case RecordingState.Recording:
                        status = "Now recording...";
                        break;
                    case RecordingState.Paused:
                        status = "Paused...";
                        break;
                    case RecordingState.Stopping:
                        status = "Stopping...";
                        break;
                    case RecordingState.Generating:
                        status = "Generating automation...";
                        break;
                    case RecordingState.Testing:
                        switch (TestExecutionStatus)
                        {
                            case TestStatus.Testing:
                                status = "Testing 1, 2, 3...";
                                break;
                            case TestStatus.Succeeded:
                                status = "Testing completed.";
                                break;
                            case TestStatus.Failed:
                                status = $"Testing failed. {TestExecutionError}";
                                break;
                        }
                        break;
                }

                return status;
            }
        }

        public Visibility RecordButtonVisibility
        {
            get => mRecordButtonVisibility;
            // Only this class, its subclasses or its own assembly can set these. Each set raises
            // PropertyChanged even when the value is unchanged.
            protected internal set
            {
                mRecordButtonVisibility = value;
                RaisePropertyChanged(nameof(RecordButtonVisibility));
            }
        }

        public Visibility StopButtonVisibility
        {
            get => mStopButtonVisibility;
            protected internal set
            {
                mStopButtonVisibility = value;
                RaisePropertyChanged(nameof(StopButtonVisibility));
            }
        }

        public Visibility TestButtonVisibility
        {
            get => mTestButtonVisibility;
            protected internal set
            {
                mTestButtonVisibility = value;
                RaisePropertyChanged(nameof(TestButtonVisibility));
            }
        }

        public Visibility ActionButtonVisibility
        {
            get => mActionButtonVisibility;
            protected internal set
            {
                mActionButtonVisibility = value;
                RaisePropertyChanged(nameof(ActionButtonVisibility));
            }
        }

        public Visibility StatusTextVisibility
        {
            get => mStatusTextVisibility;
            protected internal set
            {
                mStatusTextVisibility = value;
                RaisePropertyChanged(nameof(StatusTextVisibility));
            }
        }

        public Visibility AddApplicationVisibility
        {
            get { return mAddApplicationVisibility; }
            // Unlike the other button visibilities, this setter is public. It is recomputed after
            // an application is added, both here and in InitializeDialog.
            set
            {
                mAddApplicationVisibility = value;
                RaisePropertyChanged(nameof(AddApplicationVisibility));
            }
        }

        /// <summary>
        /// Has no backing field: every read scans all workspace files. It returns Visible if any
        /// application-type file is an adapter design component. WorkspaceIndexServiceOnFileUpdate
        /// raises its change when adapter files are added or removed.
        /// </summary>
        public Visibility AddExistingApplicationVisibility
        {
            get
            {
                var hasExistingApplication = mWorkspaceIndexService.GetAllFiles().
                    Where(f => f.Type == DesignerType.Application).
                    Select(f => new ComponentIdentity(f.Id)).Any(dcId => mComponentInfoService.IsDesignComponentKind(dcId, DesignComponentKind.Adapter));

                return hasExistingApplication ? Visibility.Visible : Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Raises no change of its own; StateChanged raises CurrentState after each session
        /// transition.
        /// </summary>
        public RecordingState CurrentState { get { return mRecordingSession.CurrentState; } }

        /// <summary>
        /// The step commands, the drag handlers and StepEditCanExecute all read CurrentItem from
        /// this view.
        /// </summary>
        public ICollectionView Steps { get { return mSteps?.View; } }
        /// <summary>
        /// The editing buffer for the inline rename. Because it is a plain auto-property,
        /// StepRenameStartExecute raises its change explicitly.
        /// </summary>
        public string ProposedControlName { get; set; }

        public Step StepInEditMode
        {
            get => mStepInEditMode;
            protected internal set
            {
                mStepInEditMode = value;
                RaisePropertyChanged(nameof(StepInEditMode));
            }
        }

        /// <summary>
        /// Reads true only for RecordingMode.Targeted; any other mode reads false. Setting false
        /// always selects Automatic.
        /// </summary>
        public bool TargetedRecordingModeOnly
        {
            get => mRecordingSession.RecordingMode == RecordingMode.Targeted;
            set
            {
                mRecordingSession.RecordingMode = value
                    ? RecordingMode.Targeted
                    : RecordingMode.Automatic;
            }
        }

        /// <summary>
        /// Pass-through to the session with no change notification, so the UI only sees values set
        /// through this property or read at bind time.
        /// </summary>
        public int RecordingHoverDelay
        {
            get => mRecordingSession.RecordingHoverDelay;
            set => mRecordingSession.RecordingHoverDelay = value;
        }

        public bool FlashHighlightDuringTest
        {
            get => mRecordingSession.FlashHighlightDuringTest;
            set => mRecordingSession.FlashHighlightDuringTest = value;
        }

        /// <summary>
        /// Set by InitializeDialog. It is the owner passed to the dependencies service when reading
        /// or adding application dependencies.
        /// </summary>
        protected internal IDesignComponent DesignComponent { get; set; }

        public bool FinishRecordingEnabled
        {
            get => mFinishRecordingEnabled;
            set
            {
                mFinishRecordingEnabled = value;
                RaisePropertyChanged(nameof(FinishRecordingEnabled));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the steps recognized as the login process.
        /// </summary>
        public IEnumerable<Step> LoginDetectedSteps
        {
            // The value is stored in the session; only this setter raises the change, so a
            // session-side update is not announced here.
            get => mRecordingSession.LoginDetectedSteps;
            set
            {
                mRecordingSession.LoginDetectedSteps = value;
                RaisePropertyChanged(nameof(LoginDetectedSteps));
            }
        }

        /// <summary>
        /// ProcessLoginDetection sets this true only when the event state is Detected; any other
        /// state clears it.
        /// </summary>
        public bool IsLoginDetected
        {
            get => mIsLoginDetected;
            set
            {
                mIsLoginDetected = value;
                RaisePropertyChanged(nameof(IsLoginDetected));
            }
        }

        /// <summary>
        /// Changes here are announced but read nowhere else in this class.
        /// </summary>
        public int LoginRegionStartOffset
        {
            get => mLoginRegionStartOffset;
            set
            {
                mLoginRegionStartOffset = value;
                RaisePropertyChanged(nameof(LoginRegionStartOffset));
            }
        }

        public int LoginRegionEndOffset
        {
            get => mLoginRegionEndOffset;
            set
            {
                mLoginRegionEndOffset = value;
                RaisePropertyChanged(nameof(LoginRegionEndOffset));
            }
        }

        /// <summary>
        /// StateChanged resets this to Testing when a test starts, and the test-completed handler
        /// sets it to the reported result.
        /// </summary>
        public TestStatus TestExecutionStatus
        {
            get => mTestExecutionStatus;
            set
            {
                mTestExecutionStatus = value;
                RaisePropertyChanged(nameof(TestExecutionStatus));
            }
        }

        public string TestExecutionError
        {
            get => mTestExecutionError;
            set
            {
                mTestExecutionError = value;
                RaisePropertyChanged(nameof(TestExecutionError));
            }
        }

        public Visibility TestingModeVisibility
        {
            get => mTestingModeVisibility;
            set
            {
                mTestingModeVisibility = value;
                RaisePropertyChanged(nameof(TestingModeVisibility));
            }
        }

        /// <summary>
        /// Disabled when Testing begins and enabled again only by the test-completed handler.
        /// </summary>
        public bool CloseTestingButtonEnabled
        {
            get => mCloseTestingButtonEnabled;
            set
            {
                mCloseTestingButtonEnabled = value;
                RaisePropertyChanged(nameof(CloseTestingButtonEnabled));
            }
        }

        #endregion Properties

        #region ICommand

        /// <summary>
        /// These command properties are get-only and created once in the DI constructor; the
        /// design-time constructor leaves them null.
        /// </summary>
        public ICommand FinishRecordingCommand { get; }
        public ICommand CancelRecordingCommand { get; }
        public ICommand TestCommand { get; }
        public ICommand StopCommand { get; }
        public ICommand RecordCommand { get; }
        public ICommand RestartCommand { get; }
        public ICommand MoveSelectedToCurrentCommand { get; }
        public ICommand MoveSelectedToNewCommand { get; }
        public ICommand CreateAutoLogin { get; }
        public ICommand DeleteSelectedCommand { get; }
        public ICommand TestSelectedCommand { get; }
        public ICommand SelectAllCommand { get; }
        public ICommand StepEditCommand { get; }
        public ICommand StepRenameStartCommand { get; }
        public ICommand StepRenameCancelCommand { get; }
        public ICommand StepRenameCommitCommand { get; }
        public ICommand StepTestCommand { get; }
        public ICommand StepHighlightCommand { get; }
        public ICommand StepDeleteCommand { get; }
        public ICommand AddApplicationCommand { get; }
        public ICommand AddExistingApplicationCommand { get; }
        public ICommand ExportToWordCommand { get; }
        public ICommand IgnoreCommand { get; }
        public ICommand CloseTestingCommand { get; }
        /// <summary>
        /// The only command with a setter, so it can be replaced after construction.
        /// </summary>
        public ICommand AddManualStepCommand { get; set; }

        #endregion ICommand

        #region Implementation

        /// <summary>
        /// Gets or sets a value indicating whether the recording window is safe to close
        /// </summary>
        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        #region Protected Methods

        /// <summary>
        /// Finishes the session before raising CloseWindow, so the session has completed by the
        /// time the view reacts to the flag.
        /// </summary>
        protected internal void FinishRecordingExecute(object parameter)
        {
            mRecordingSession.Finish();
            CloseWindow = true;
        }

        /// <summary>
        /// The parameter must be a boxed bool. True asks the user to confirm and does nothing if
        /// they decline. False abandons the session straight away. Any other value, including null,
        /// throws.
        /// </summary>
        protected internal void CancelRecordingExecute(object parameter)
        {
            if (!(parameter is bool))
            {
                throw new ArgumentException($"Invalid verb parameter: {parameter}");
            }

            var needsConfirmation = (bool)parameter;

            if (needsConfirmation && !mMessageService.ShowMessageConfirmation("This action will cancel your recording. Do you wish to continue?"))
            {
                return;
            }

            mRecordingSession.Abandon();
            CloseWindow = true;
        }

        /// <summary>
        /// Test and Record share the same rule: they are enabled only while the session is Paused.
        /// </summary>
        protected internal bool TestCanExecute(object parameter)
        {
            return (CurrentState == RecordingState.Paused);
        }

        protected internal void TestExecute(object parameter)
        {
            mRecordingSession.Play();
        }

        /// <summary>
        /// Stopping pauses the session rather than ending it; only Finish and Abandon end it.
        /// </summary>
        protected internal void StopExecute(object parameter)
        {
             mRecordingSession.Pause();
        }

        protected internal bool RecordCanExecute(object parameter)
        {
            return (CurrentState == RecordingState.Paused);
        }

        protected internal void RecordExecute(object parameter)
        {
            mRecordingSession.Resume();
        }

        protected internal void RestartExecute(object parameter)
        {
            // The restart runs first, then the control-access dictionary is cleared.
            mRecordingSession.RestartApplications();
            mControlAccessMonitor.ClearControlAccessDictionary();
        }

        /// <summary>
        /// The list predicates below share one pattern: null gives false, a non-IList throws
        /// ArgumentException, and otherwise the command is enabled only for a non-empty selection.
        /// </summary>
        protected internal bool MoveSelectedToCurrentCanExecute(object parameter)
        {
            if (parameter == null)
            {
                return false;
            }

            if (!(parameter is IList list))
            {
                throw new ArgumentException("Not a list.", nameof(parameter));
            }

            return (list.Count > 0);
        }

        /// <summary>
        /// The selection is put back into session order before generating, then appended to the
        /// automation identified by the session's current AutomationId.
        /// </summary>
        protected internal void MoveSelectedToCurrentExecute(object parameter)
        {
            if (!(parameter is IList list))
            {
                throw new ArgumentException("Not a list.", nameof(parameter));
            }

            var orderedSteps = GetOrderedStepList(list);

            mRecordingSession.Generate(orderedSteps, mRecordingSession.AutomationId, AutomationGeneration.AddToExisting);
        }

        protected internal bool MoveSelectedToNewCanExecute(object parameter)
        {
            if (parameter == null)
            {
                return false;
            }

            if (!(parameter is IList list))
            {
                throw new ArgumentException("Not a list.", nameof(parameter));
            }

            return (list.Count > 0);
        }

        protected internal void MoveSelectedToNewExecute(object parameter)
        {
            if (!(parameter is IList list))
            {
                throw new ArgumentException("Not a list.", nameof(parameter));
            }

            var orderedSteps = GetOrderedStepList(list);

            // Same ordering as the previous command, but it generates with a null automation id in
            // Overwrite mode.
            mRecordingSession.Generate(orderedSteps, null, AutomationGeneration.Overwrite);
        }

        /// <summary>
        /// Also disabled while no login steps have been detected, whatever the selection holds.
        /// </summary>
        protected internal bool CreateAutoLoginCanExecute(object parameter)
        {
            if (parameter == null || LoginDetectedSteps == null)
            {
                return false;
            }

            if (!(parameter is IList list))
            {
                throw new ArgumentException("Not a list.", nameof(parameter));
            }

            return (list.Count > 0);
        }

        /// <summary>
        /// Uses the first detected login step's ControlId to find a component, then gets a
        /// credential provider from its Site. Builds a Credential from the control ids of the user
        /// name, password and login steps and puts it first in the provider's credentials.
        /// Afterwards it removes all detected login steps from the session and shows a notification
        /// naming the credentials owner. First throws InvalidOperationException if any of the three
        /// login control types is missing from the steps.
        /// </summary>
        protected internal void CreateAutoLoginExecute(object parameter)
        {
            var steps = LoginDetectedSteps;

            mComponentDictionaryService.TryGet(steps.First().ControlId, out IComponent component);

            // Returns quietly when the control's component is not in the dictionary; nothing is
            // added and no step is removed.
            if (component == null)
            {
                return;
            }

            var credentialProvider = component.Site.GetService<ICredentialProvider>(true);
            var credentialCollection = credentialProvider.Credentials;
            var credential = new Credential
            {
                UserNameControl = new ReferenceIdentity(steps.First(s => s.LoginControlType == LoginControlType.UserName).ControlId.ToString()),
                PasswordControl = new ReferenceIdentity(steps.First(s => s.LoginControlType == LoginControlType.Password).ControlId.ToString()),
                LoginControl = new ReferenceIdentity(steps.First(s => s.LoginControlType == LoginControlType.Login).ControlId.ToString())
            };

            // Inserted at index 0, so the new credential comes before any credentials already in
            // the collection.
            credentialCollection.Insert(0, credential);

            // The steps are removed only after the credential is stored, so a failure while
            // building the credential leaves the steps in the list.
            steps?.ForEach(step => mRecordingSession.RemoveStep(step, false), true);
            mNotificationMessageBridge.ShowNotification($"Added Assisted sign-on credential to {credentialProvider.CredentialsOwner.Site.Name}.");
        }

        protected internal bool DeleteSelectedCanExecute(object parameter)
        {
            if (parameter == null)
            {
                return false;

            }

            if (!(parameter is IList list))
            {
                throw new ArgumentException("Not a list.", nameof(parameter));
            }

            return (list.Count > 0);
        }

        protected internal void DeleteSelectedExecute(object parameter)
        {
            if (!(parameter is IList list))
            {
                throw new ArgumentException("Not a list.", nameof(parameter));
            }

            // Copies the selection into a new list first, so the loop does not enumerate the
            // selection while the removals may change it.
            var steps = new List<Step>(list.Cast<Step>());

            steps.ForEach(s => mRecordingSession.RemoveStep(s, false));
        }

        protected internal bool TestSelectedCanExecute(object parameter)
        {
            if (parameter == null)
            {
                return false;
            }

            if (!(parameter is IList list))
            {
                throw new ArgumentException("Not a list.", nameof(parameter));
            }

            return (list.Count > 0);
        }

        /// <summary>
        /// The steps are played in session order, whatever order they were selected in. An empty
        /// list plays nothing.
        /// </summary>
        protected internal void TestSelectedExecute(object parameter)
        {
            if (!(parameter is IList list))
            {
                throw new ArgumentException("Not a list.", nameof(parameter));
            }

            if (list.Count > 0)
            {
                var orderedSteps = GetOrderedStepList(list);

                mRecordingSession.Play(orderedSteps);
            }
        }

        /// <summary>
        /// Marks every step in the given list as selected; it does not read the Steps view, so the
        /// caller must pass the full list.
        /// </summary>
        protected internal void SelectAllExecute(object parameter)
        {
            if (!(parameter is IList list))
            {
                throw new ArgumentException("Not a list.", nameof(parameter));
            }

            list.Cast<Step>().ForEach(s => s.IsSelected = true, false);
        }

        /// <summary>
        /// The parameter must be a Func&lt;Rect&gt; that supplies the anchor rectangle of the
        /// current row. It is only invoked when the command executes, so the position reflects the
        /// layout at that moment.
        /// </summary>
        protected internal bool StepEditCanExecute(object parameter)
        {
            if (parameter == null)
            {
                return false;
            }

            if (!(parameter is Func<Rect>))
            {
                throw new ArgumentException("parameter is not a Func<Rect>", nameof(parameter));
            }

            return (Steps.CurrentItem is Step);
        }

        protected internal void StepEditExecute(object parameter)
        {
            if (!(parameter is Func<Rect>))
            {
                throw new ArgumentException("parameter is not a Func<Rect>", nameof(parameter));
            }

            if (!(Steps.CurrentItem is Step step))
            {
                throw new InvalidOperationException("No current step.");
            }

            var func = parameter as Func<Rect>;
            var rectangle = func();

            // Places the dialog near the bottom centre of the anchor. For example, X=100, Y=200,
            // Width=80, Height=30 gives Left 100+40-10=130 and Top 200+30-5=225.
            var point = new Point(rectangle.X + rectangle.Width / 2 - 10, rectangle.Y + rectangle.Height - 5);

            var windowProps = new Dictionary<string, object>
            {
                { "WindowStartupLocation", WindowStartupLocation.Manual },
                { "Left", point.X },
                { "Top", point.Y },
                { "ShowInTaskbar", true }
            };

            // The session marks the step while its modal dialog is open and clears the mark after
            // the dialog closes, whatever the result. An exception from the dialog skips the
            // clearing.
            mRecordingSession.StepInEditMode = step;

            // A manual step is edited on a clone. Its application, control, member, input and
            // output data are copied back only if the dialog returns true, so cancelling leaves
            // the step untouched. A recorded step is handed to its dialog directly and the result
            // is ignored.
            if (step is ManualStep)
            {
                var manualStep = (Step)step.Clone();
                var done = mDialogService.ShowDialog<ManualStepView, bool>(mWindowManagementService.GetTopMostWindow<RecordingView>(),
                            mRecordingContainer, new object[] { mRecordingContainer, manualStep, false }, windowProps);
                if (done)
                {
                    step.Application = manualStep.Application;
                    step.ControlId = manualStep.ControlId;
                    step.MemberData = manualStep.MemberData;
                    step.OutputInfo = manualStep.OutputInfo;
                    step.InputInfo = manualStep.InputInfo;
                    mStepInfoService.SetInfo(step, false);
                }
            }
            else
            {
                mDialogService.ShowDialog<StepView, bool>(mWindowManagementService.GetTopMostWindow<RecordingView>(),
                    mRecordingContainer, new object[] { mRecordingContainer, step, false }, windowProps);
            }

            mRecordingSession.StepInEditMode = null;
        }

        /// <summary>
        /// Inline rename is offered for a current step that is not a ManualStep, only outside
        /// Testing, and only when that step is not already being renamed.
        /// </summary>
        protected internal bool StepRenameStartCanExecute(object parameter)
        {
            if (Steps.CurrentItem is ManualStep)
            {
                return false;
            }

            return ((Steps.CurrentItem is Step step) && (CurrentState != RecordingState.Testing) && (step != StepInEditMode));
        }

        protected internal void StepRenameStartExecute(object parameter)
        {
            if (!(Steps.CurrentItem is Step step))
            {
                throw new InvalidOperationException("No current step.");
            }

            if (step == StepInEditMode)
            {
                throw new InvalidOperationException("Step already in edit mode.");
            }

            // Seeds the buffer with the current name and raises the change by hand, because
            // ProposedControlName does not notify on its own.
            ProposedControlName = step.ControlName;
            RaisePropertyChanged(nameof(ProposedControlName));

            StepInEditMode = step;
        }

        protected internal bool StepRenameCancelCanExecute(object parameter)
        {
            // Cancel and commit are enabled only while the current item is the step being renamed;
            // moving the current item elsewhere disables both.
            return (Steps.CurrentItem is Step step) && (step == StepInEditMode);
        }

        protected internal void StepRenameCancelExecute(object parameter)
        {
            if (!(Steps.CurrentItem is Step step))
            {
                throw new InvalidOperationException("No current step.");
            }

            StepInEditMode = null;
        }

        protected internal bool StepRenameCommitCanExecute(object parameter)
        {
            return (Steps.CurrentItem is Step step) && (step == StepInEditMode);
        }

        protected internal void StepRenameCommitExecute(object parameter)
        {
            if (!(Steps.CurrentItem is Step step))
            {
                throw new InvalidOperationException("No current step.");
            }

            if (step != StepInEditMode)
            {
                throw new InvalidOperationException("Step not in edit mode.");
            }

            // The rename only happens when the name changed, and it is applied to the component's
            // Site.Name rather than to the step itself. If the control is not found, the exception
            // leaves StepInEditMode set.
            if (ProposedControlName != step.ControlName)
            {
                if (!mComponentDictionaryService.TryGet(step.ControlId, out IComponent component))
                {
                    throw new InvalidOperationException($"Control '{step.ControlId}' was not found");
                }
                component.Site.Name = ProposedControlName;
            }
            StepInEditMode = null;
        }

        /// <summary>
        /// A single step can be tested in any state except NoActiveSession, including while
        /// recording.
        /// </summary>
        protected internal bool StepTestCanExecute(object parameter)
        {
            if (CurrentState == RecordingState.NoActiveSession)
            {
                return false;
            }

            return (Steps.CurrentItem is Step);
        }

        protected internal void StepTestExecute(object parameter)
        {
            if (!(Steps.CurrentItem is Step step))
            {
                throw new InvalidOperationException("No current step.");
            }

            mRecordingSession.Play(new[] { step });
        }

        /// <summary>
        /// Manual steps are never highlighted. For other steps the highlight service decides
        /// whether the step can be highlighted.
        /// </summary>
        protected internal bool StepHighlightCanExecute(object parameter)
        {
            if (!(Steps.CurrentItem is Step step))
            {
                return false;
            }

            if (step is ManualStep)
            {
                return false;
            }

            return mHighlightStep.CanHighlight(step);
        }

        protected internal void StepHighlightExecute(object parameter)
        {
            if (!(Steps.CurrentItem is Step step))
            {
                throw new InvalidOperationException("No current step.");
            }

            // The step's adapter is brought to the front before flashing, so the highlight is
            // drawn over a visible window.
            mRecordingSession.BringAdapterToFront(step);
            mHighlightStep.FlashHighlight(step);
        }

        /// <summary>
        /// Deleting a single step is blocked only during Testing.
        /// </summary>
        protected internal bool StepDeleteCanExecute(object parameter)
        {
            return ((Steps.CurrentItem is Step) && (CurrentState != RecordingState.Testing));
        }

        protected internal void StepDeleteExecute(object parameter)
        {
            if (!(Steps.CurrentItem is Step step))
            {
                throw new InvalidOperationException("No current step.");
            }

            mRecordingSession.RemoveStep(step, false);
        }

        /// <summary>
        /// Applies one fixed layout per state. Starting, Generating and Stopping share a layout in
        /// which only the status text shows, and they leave FinishRecordingEnabled as it was. A
        /// state not listed in the switch changes no visibility but still raises the change
        /// notifications and refreshes the commands.
        /// </summary>
        protected internal void StateChanged(RecordingState state)
        {

            switch (state)
            {
                case RecordingState.NoActiveSession:
                    StatusTextVisibility = Visibility.Collapsed;
                    RecordButtonVisibility = Visibility.Visible;
                    StopButtonVisibility = Visibility.Collapsed;
                    TestButtonVisibility = Visibility.Visible;
                    ActionButtonVisibility = Visibility.Visible;
                    TestingModeVisibility = Visibility.Collapsed;
                    FinishRecordingEnabled = true;
                    break;

                case RecordingState.Starting:
                    StatusTextVisibility = Visibility.Visible;
                    RecordButtonVisibility = Visibility.Collapsed;
                    StopButtonVisibility = Visibility.Collapsed;
                    TestButtonVisibility = Visibility.Collapsed;
                    ActionButtonVisibility = Visibility.Collapsed;
                    TestingModeVisibility = Visibility.Collapsed;
                    break;

                case RecordingState.Generating:
                    StatusTextVisibility = Visibility.Visible;
                    RecordButtonVisibility = Visibility.Collapsed;
                    StopButtonVisibility = Visibility.Collapsed;
                    TestButtonVisibility = Visibility.Collapsed;
                    ActionButtonVisibility = Visibility.Collapsed;
                    TestingModeVisibility = Visibility.Collapsed;
                    break;

                case RecordingState.Recording:
                    StatusTextVisibility = Visibility.Visible;
                    RecordButtonVisibility = Visibility.Collapsed;
                    StopButtonVisibility = Visibility.Visible;
                    TestButtonVisibility = Visibility.Collapsed;
                    ActionButtonVisibility = Visibility.Collapsed;
                    FinishRecordingEnabled = true;
                    TestingModeVisibility = Visibility.Collapsed;
                    break;

                case RecordingState.Paused:
                    StatusTextVisibility = Visibility.Collapsed;
                    RecordButtonVisibility = Visibility.Visible;
                    StopButtonVisibility = Visibility.Collapsed;
                    TestButtonVisibility = Visibility.Visible;
                    ActionButtonVisibility = Visibility.Visible;
                    TestingModeVisibility = Visibility.Collapsed;
                    FinishRecordingEnabled = true;
                    break;

                case RecordingState.Stopping:
                    StatusTextVisibility = Visibility.Visible;
                    RecordButtonVisibility = Visibility.Collapsed;
                    StopButtonVisibility = Visibility.Collapsed;
                    TestButtonVisibility = Visibility.Collapsed;
                    ActionButtonVisibility = Visibility.Collapsed;
                    TestingModeVisibility = Visibility.Collapsed;
                    break;

                // Entering Testing resets the test outcome to Testing with an empty error, shows
                // the testing panel and disables the close-testing button until the test-completed
                // handler runs.
                case RecordingState.Testing:
                    StatusTextVisibility = Visibility.Visible;
                    RecordButtonVisibility = Visibility.Collapsed;
                    StopButtonVisibility = Visibility.Collapsed;
                    TestButtonVisibility = Visibility.Collapsed;
                    ActionButtonVisibility = Visibility.Collapsed;
                    FinishRecordingEnabled = false;
                    TestingModeVisibility = Visibility.Visible;
                    CloseTestingButtonEnabled = false;
                    TestExecutionStatus = TestStatus.Testing;
                    TestExecutionError = string.Empty;
                    break;
            }

            // CurrentState and Status are computed properties, so their changes must be raised
            // here after every transition.
            RaisePropertyChanged(nameof(CurrentState));
            RaisePropertyChanged(nameof(Status));

            // Runs after the layout updates, so command predicates such as TestCanExecute and
            // RecordCanExecute see the new state.
            mCommandManagerService.RefreshCommands();
        }

        protected internal void OnWorkspaceClosed(object sender, EventArgs e)
        {
            // Closing the workspace only raises the close flag; it does not finish or abandon the
            // session.
            CloseWindow = true;
        }

        /// <summary>
        /// Additions and removals share this handler. It ignores non-application files and raises
        /// the change only when the path resolves to an adapter file type.
        /// </summary>
        protected internal void WorkspaceIndexServiceOnFileUpdate(object sender, FileInformationEventArgs e)
        {
            if (e.FileInfo == null || e.FileInfo.Type != DesignerType.Application)
            {
                return;
            }

            var fileType = mFileSupportService.GetFileType(e.FileInfo.Path);
            if (fileType == KnownFileType.Adapter)
            {
                RaisePropertyChanged(nameof(AddExistingApplicationVisibility));
            }
        }

        /// <summary>
        /// Takes a snapshot of the adapter dependencies before and after the selection dialog and
        /// starts only the difference. For example, before {A} and after {A, B} gives [B], which is
        /// started, and then the add-application button is hidden. Cancelling, or choosing an
        /// application that was already a dependency, starts nothing.
        /// </summary>
        protected internal void AddExistingApplicationExecute(object obj)
        {
            var initialDependencies = GetApplicationDependencies();

            if (!ShowSelectionApplicationWindow())
            {
                return;
            }

            var updatedDependencies = GetApplicationDependencies();

            var diffApps = updatedDependencies.Except(initialDependencies).ToList();

            if (diffApps.Count > 0)
            {
                mApplicationManager.StartNewApplications(diffApps);

                AddApplicationVisibility = Visibility.Collapsed;

            }
        }

        /// <summary>
        /// Runs the new-application wizard and leaves quietly if no path or no indexed file id
        /// comes back. Otherwise it adds the file id as a dependency, starts that application, and
        /// recomputes the button visibility from the current dependencies.
        /// </summary>
        protected internal void AddApplicationExecute(object obj)
        {
            var filePath = mNewFileDialogService.PromptForApplicationWizard();
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }

            var file = mWorkspaceIndexService.GetFile(filePath);
            if (file == null || string.IsNullOrWhiteSpace(file.Id))
            {
                return;
            }

            mDesignComponentDependenciesService.AddDependencies(DesignComponent, new[] { file.Id });

            mApplicationManager.StartNewApplications(
                new List<ComponentIdentity> { new ComponentIdentity(file.Id) });

            AddApplicationVisibility = GetApplicationDependencies().Any() ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Enabled by a non-empty selection list, following the same pattern as the other list
        /// predicates.
        /// </summary>
        protected internal bool ExportToWordCanExecute(object parameter)
        {
            if (parameter == null)
            {
                return false;
            }

            if (!(parameter is IList list))
            {
                throw new ArgumentException("Not a list.", nameof(parameter));
            }

            return (list.Count > 0);
        }

        /// <summary>
        /// Hands every item of the Steps view, cast to Step, to the export service; the command
        /// parameter is not used.
        /// </summary>
        protected internal void ExportToWord(object obj)
        {
            mExportRecordingStepsService.ExportToWord(Steps.Cast<Step>());
        }

        /// <summary>
        /// Sends a Removed event through the same path as a session notification. IsLoginDetected
        /// becomes false, and the offsets and steps are taken from that new arguments object.
        /// </summary>
        protected internal void IgnoreExecute(object obj)
        {
            ProcessLoginDetection(new LoginStepsDetectedEventArgs(LoginDetectionState.Removed));
        }

        /// <summary>
        /// Sorts the given steps by their position in the session's list. For example, a selection
        /// [step at 5, step at 2] becomes [step at 2, step at 5]. A step missing from the session
        /// gets index -1 and sorts first.
        /// </summary>
        protected internal List<Step> GetOrderedStepList(IList unorderedSteps)
        {
            return unorderedSteps.Cast<Step>().OrderBy(step => mRecordingSession.Steps.IndexOf(step)).ToList();
        }

        protected internal void CloseTestingExecute(object parameter)
        {
            // Only asks the session to close testing; the layout changes when the session reports
            // its next state.
            mRecordingSession.CloseTesting();
        }

        /// <summary>
        /// With a Func&lt;Rect&gt;, the dialog opens 10 units right of the rectangle, level with
        /// its top. Without one, it uses manual startup with no Left or Top. A new ManualStep with
        /// an empty control is prepared, and on success only its member, input and output data are
        /// passed to the session; the step object itself is not added.
        /// </summary>
        protected internal void AddManualStepExecute(object parameter)
        {
            Dictionary<string, object> windowProps;
            if (parameter is Func<Rect> func)
            {
                var rectangle = func();
                windowProps = new Dictionary<string, object>
                {
                    { "WindowStartupLocation", WindowStartupLocation.Manual },
                    { "Left", rectangle.Right + 10 },
                    { "Top", rectangle.Top },
                    { "ShowInTaskbar", true }
                };
            }
            else
            {
                windowProps = new Dictionary<string, object>
                {
                    { "WindowStartupLocation", WindowStartupLocation.Manual },
                    { "ShowInTaskbar", true }
                };
            }

            var step = new ManualStep(0)
            {
                ControlId = ComponentIdentity.Empty,
                MemberData = null,
                InputInfo = null,
                OutputInfo = null
            };
            mStepInfoService.SetInfo(step, true);
            // The dialog runs through the UI thread invoker. StepInEditMode is set and cleared
            // inside the same delegate, so it spans exactly the dialog.
            mUIThreadInvoker.ScheduleInvoke(() =>
            {
                mRecordingSession.StepInEditMode = step;
                var done = mDialogService.ShowDialog<ManualStepView, bool>(mWindowManagementService.GetTopMostWindow<RecordingView>(),
                                mRecordingContainer, new object[] { mRecordingContainer, step, false }, windowProps);

                if (done)
                {
                    mRecordingSession.AddManualStep(step.MemberData, step.InputInfo, step.OutputInfo);
                }

                mRecordingSession.StepInEditMode = null;
            });
        }

        #region Private Methods

        /// <summary>
        /// Returns false when the workspace has no adapter applications or when the dialog returns
        /// null. Otherwise it adds the chosen application's design component id as a dependency and
        /// returns true. True only means a dependency was requested; the caller still compares the
        /// before and after lists.
        /// </summary>
        protected internal bool ShowSelectionApplicationWindow()
        {
            // This is a deferred query, so the workspace files are enumerated again by Any and
            // again by the dialog.
            var applicationsList = mWorkspaceIndexService.GetAllFiles().
            Where(f => f.Type == DesignerType.Application).Where(f => mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(f.Id), DesignComponentKind.Adapter)).
            Select(f => new ComponentIdentity(f.Id));

            if (!applicationsList.Any())
            {
                return false;
            }

            var componentId = mDialogService.ShowDialog<SelectApplicationWindow, ComponentIdentity>(applicationsList);

            if (componentId == null)
            {
                return false;
            }

            mDesignComponentDependenciesService.AddDependencies(
                DesignComponent, new[] { mComponentInfoService.GetDesignComponentId(componentId).ToString() });

            return true;
        }

        /// <summary>
        /// Session notifications and the Ignore command share ProcessLoginDetection, so both update
        /// the login properties in the same way.
        /// </summary>
        private void RecordingSession_LoginStepsDetected(object sender, LoginStepsDetectedEventArgs eventArgs)
        {
            ProcessLoginDetection(eventArgs);
        }

        private void RecordingSession_StateChanged(object sender, EventArgs e)
        {
            StateChanged(mRecordingSession.CurrentState);
        }

        /// <summary>
        /// Ignored unless the session is Recording. It builds a step for the targeted control and
        /// positions its dialog under the control. For example, X=100, Width=80 gives Left min(115,
        /// 130)=115; a narrow Width=20 gives min(115, 100)=100. With Y=200 and Height=30, Top is
        /// 225. The step reaches the session only if the dialog returns true.
        /// </summary>
        private void RecordingSession_TargetReady(object sender, ApplicationTargetReadyEventArgs eventArgs)
        {
            if (CurrentState != RecordingState.Recording)
            {
                return;
            }

            var step = new Step(0)
            {
                Application = eventArgs.Application,
                ControlId = eventArgs.ControlId,
                MemberData = null,
                InputInfo = null,
                OutputInfo = null,
                TargetId = eventArgs.TargetElementId,
            };
            // Fills in the step's info before the dialog opens, so the dialog starts from that
            // prepared data.
            mStepInfoService.SetInfo(step, true);

            var rectangle = eventArgs.TargetControlScreenRectangle;
            var bottomCenterPoint = rectangle.Y + rectangle.Height - 5;
            var leftPoint = Math.Min(rectangle.X + 15, rectangle.X + rectangle.Width / 2 - 10);
            var windowProps = new Dictionary<string, object>
            {
                {"WindowStartupLocation", WindowStartupLocation.Manual},
                {"Left", leftPoint},
                {"Top", bottomCenterPoint},
                {"ShowInTaskbar", true}
            };

            mUIThreadInvoker.ScheduleInvoke(() =>
            {
                mRecordingSession.StepInEditMode = step;
                var doneRecording = mDialogService.ShowDialog<StepView, bool>(
                    mWindowManagementService.GetTopMostWindow<RecordingView>(),
                    mRecordingContainer, new object[] { mRecordingContainer, step, eventArgs.ExecuteOnSave }, windowProps);

                if (doneRecording)
                {
                    // Passes both eventArgs.TargetId and the step's TargetId, which was set from
                    // eventArgs.TargetElementId; the two values are distinct.
                    mRecordingSession.AddStep(step.ControlId, eventArgs.TargetId, step.MemberData, step.InputInfo,
                        step.OutputInfo, step.TargetId);
                }

                mRecordingSession.StepInEditMode = null;
            });
        }

        /// <summary>
        /// Records the outcome and enables the close-testing button. The state stays unchanged
        /// here; Status is raised by hand because its text depends on the outcome.
        /// </summary>
        private void RecordingSession_TestCompleted(object sender, TestCompletedEventArgs e)
        {
            TestExecutionStatus = e.ExecutionStatus;
            TestExecutionError = e.ErrorMessage;
            CloseTestingButtonEnabled = true;

            RaisePropertyChanged(nameof(Status));
        }

        /// <summary>
        /// Converts each dependency string of DesignComponent into a ComponentIdentity and keeps
        /// only the adapter kinds. It returns an empty list when there are none.
        /// </summary>
        private List<ComponentIdentity> GetApplicationDependencies()
        {
            var applications = new List<ComponentIdentity>();
            var dependencies = mDesignComponentDependenciesService.GetDependencies(DesignComponent).ToList();

            foreach (var dependency in dependencies)
            {
                var componentId = new ComponentIdentity(dependency);
                if (mComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter))
                {
                    applications.Add(componentId);
                }
            }

            return applications;
        }

        /// <summary>
        /// Copies every field of the event arguments, so a Removed event also replaces the offsets
        /// and the detected steps.
        /// </summary>
        private void ProcessLoginDetection(LoginStepsDetectedEventArgs eventArgs)
        {
            LoginRegionStartOffset = eventArgs.StartIndex;
            LoginRegionEndOffset = eventArgs.EndIndex;
            IsLoginDetected = eventArgs.State == LoginDetectionState.Detected;
            LoginDetectedSteps = eventArgs.Steps;
        }

        #endregion Private Methods

        #region Drag-Drop Handlers

        /// <summary>
        /// The format string must match the one DropData reads back. The data is the view's current
        /// step.
        /// </summary>
        public void GetData(out string format, out object data)
        {
            format = "TORROVIO_RECORDING_ASSISTANT";
            data = Steps.CurrentItem;
        }

        /// <summary>
        /// Dragging is allowed only while Paused or Recording, never during an inline rename, and
        /// only when a step is current.
        /// </summary>
        public bool CanDragData()
        {
            if (((CurrentState != RecordingState.Paused) && (CurrentState != RecordingState.Recording)) || (StepInEditMode != null))
            {
                return false;
            }

            return (Steps.CurrentItem is Step);
        }

        /// <summary>
        /// Dropping requires a Step target, a DataObject payload and exactly one selected step in
        /// the view.
        /// </summary>
        public bool CanDropData(object dataContext, object data)
        {
            if ((CurrentState != RecordingState.Paused) && (CurrentState != RecordingState.Recording))
            {
                return false;
            }

            return (dataContext is Step && data is DataObject) && Steps.Cast<Step>().Count(s => s.IsSelected) == 1;
        }

        /// <summary>
        /// The target index is taken before the source step is removed. With [A,B,C,D], dragging A
        /// onto C gives index 2, removal leaves [B,C,D], and inserting at 2 gives [B,C,A,D].
        /// Dragging D onto B gives index 1 and results in [A,D,B,C]. So a step moved down lands
        /// after its target, and a step moved up lands before it.
        /// </summary>
        public void DropData(object dataContext, object data)
        {
            if (!(dataContext is Step targetStep))
            {
                return;
            }

            if (!(data is DataObject dataObject))
            {
                return;
            }

            if (!(dataObject.GetData("TORROVIO_RECORDING_ASSISTANT") is Step sourceStep))
            {
                return;
            }

            var targetIndex = mRecordingSession.Steps.IndexOf(targetStep);
            // A target that is not in the session's list cancels the drop before anything is
            // removed.
            if (targetIndex < 0)
            {
                return;
            }

            // Passes true here, whereas the delete commands pass false when they remove steps.
            mRecordingSession.RemoveStep(sourceStep, true);
            mRecordingSession.InsertStep(targetIndex, sourceStep);
        }

        #endregion Drag-Drop Handlers

        #endregion Implementation

        #region IDisposable Support

        /// <summary>
        /// Only detaches the session and workspace handlers registered in the constructor; it does
        /// not touch the session, the steps or any other field.
        /// </summary>
        public void Dispose()
        {
            if (mDisposing)
            {
                return;
            }
            mDisposing = true;
            mRecordingSession.StateChanged -= RecordingSession_StateChanged;
            mRecordingSession.TargetReady -= RecordingSession_TargetReady;
            mRecordingSession.LoginStepsDetected -= RecordingSession_LoginStepsDetected;
            mRecordingSession.TestCompleted -= RecordingSession_TestCompleted;
            mWorkspaceIndexService.Closed -= OnWorkspaceClosed;
            mWorkspaceIndexService.FileAdded -= WorkspaceIndexServiceOnFileUpdate;
            mWorkspaceIndexService.FileRemoved -= WorkspaceIndexServiceOnFileUpdate;
        }

        #endregion IDisposable Support
    }
    #endregion

}
