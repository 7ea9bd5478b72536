/*
 * Backs the detail view of a single test case. It exposes the test case's name, setup and cleanup
 * automations, ignore-results flag, supported environments, run history and an AI banner for
 * binding. InitializeData stores the TestCaseItemModel and copies its details into bindable
 * properties through LoadTestCaseDetails. LoadedCommand runs LoadExecute once: it builds the
 * automation views and the environment list and subscribes to run-completed, test-case-saved and
 * environments-changed events. Dispose removes those subscriptions. mEnvironments is assigned only
 * in LoadExecute and in the design-time path never, and LoadSupportedEnvironments and the
 * environment handlers read it.
 */
#region Using Statements

using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;

using Torrovio.Container.Design.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Messages;
using Torrovio.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using EnvironmentItemModel = Torrovio.Testing.Models.EnvironmentItemModel;
using ExecutionState = Torrovio.Testing.Models.ExecutionState;
using ExecutionStatus = Torrovio.Testing.Models.ExecutionStatus;
using ITestCaseManager = Torrovio.Testing.Design.Services.ITestCaseManager;
using TestCase = Torrovio.Testing.Models.TestCase;
using TestCaseItemModel = Torrovio.Testing.Design.Models.TestCaseItemModel;
using TestCaseRun = Torrovio.Testing.Models.TestCaseRun;
using TestCaseRunEventArgs = Torrovio.Testing.Services.TestCaseRunEventArgs;
using TestCaseSavedEventArgs = Torrovio.Testing.Services.TestCaseEventArgs;
using TestExplorerItemModel = Torrovio.Testing.Design.Models.TestExplorerItemModel;
using TestResult = Torrovio.Testing.Models.TestResult;
using Visibility = System.Windows.Visibility;
using Torrovio.Testing.Services;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Design.Services;

#endregion

namespace Torrovio.Testing.Design.ViewModels
{
    /// <summary>
    /// Registered with the RaltaRix container under its own type for the TestDesign container.
    /// </summary>
    [RaltaRix.Service(typeof(TestCaseViewModel), RaltaRix.ServiceType.Instance, RaltaRix.SupportedContainers.TestDesign)]
    public class TestCaseViewModel : BaseTestViewModel
    {
        #region ################ Constructors ################

        /// <summary>
        /// Design-time constructor with fixed sample data. No services or commands are assigned
        /// here, so only the sample test case, automation name and one successful run are
        /// available.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public TestCaseViewModel()
        {
            // Sample values shown by the designer preview, including a single 13-minute successful
            // run.
            AutomationName = "Temp_Automation";
            TestCase = new TestCase { TestCaseName = "Add Customer_Platinum", Description = "Sample Description" };
            TestCaseResults = new ObservableCollection<TestCaseRun>();
            TestCaseResults.Add(new TestCaseRun() { TestResult = TestResult.Success, StartTime = DateTime.Now, ExecutionTime = new TimeSpan(0, 0, 13, 0) });
        }

        /// <summary>
        /// Stores every injected service and creates the commands. Event subscriptions are deferred
        /// to LoadExecute, not made here.
        /// </summary>
        public TestCaseViewModel(ICommandFactory commandFactory, IDesignerIndexService designerIndexService,
            ITestExplorerRuntimeService testExplorerRuntimeService, ITestCaseResultManager testCaseResultManager,
            IUIThreadInvoker uiThreadInvoker, ITestExplorerIndexService testExplorerIndexService, ITestArtifactsProviderService testArtifactsProviderService,
            ITestCaseManager testCaseManager, IMessageService messageService, IEnvironmentOverrideService environmentOverrideService,
            IScopedMemberModelHelper scopedMemberModelHelper, IControlService controlService, IEventAggregator eventAggregator)
            : base(commandFactory, designerIndexService, testExplorerIndexService)
        {
            mDesignerIndexService = designerIndexService;
            mTestExplorerRuntimeService = testExplorerRuntimeService;
            mTestCaseResultManager = testCaseResultManager;
            mUiThreadInvoker = uiThreadInvoker;
            mTestExplorerIndexService = testExplorerIndexService;
            mTestArtifactsProviderService = testArtifactsProviderService;
            mTestCaseManager = testCaseManager;
            mMessageService = messageService;
            mEnvironmentOverrideService = environmentOverrideService;
            mScopedMemberModelHelper = scopedMemberModelHelper;
            mControlService = controlService;
            mEventAggregator = eventAggregator;

            // OpenAutomation and both clear commands are enabled only when their parameter is a
            // non-empty ComponentIdentity.
            OpenAutomationCommand = commandFactory.CreateCommand(OpenAutomationExecute, OpenAutomationCanExecute);
            ShowDetailsCommand = commandFactory.CreateCommand(ShowDetailsExecute, null);
            OpenTestCaseResultsCommand = commandFactory.CreateCommand(OpenTestCaseResultsExecute, null);
            LoadedCommand = commandFactory.CreateCommand(LoadExecute, null);
            ClearTestCaseSetupCommand = commandFactory.CreateCommand(ClearTestCaseSetupExecute, ClearCanExecute);
            ClearTestCaseCleanupCommand = commandFactory.CreateCommand(ClearTestCaseCleanupExecute, ClearCanExecute);
            EnvironmentsSelectionChangeCommand = commandFactory.CreateCommand(EnvironmentsSelectionChangeExecute, null);
            CreateAutomationCommand = commandFactory.CreateCommand(CreateAutomationExecute, null);
        }

        #endregion

        #region ################ Properties ################

        public TestCaseRun SelectedItem
        {
            get
            {
                return mSelectedItem;
            }
            set
            {
                mSelectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        public string AutomationName
        {
            get
            {
                return mAutomationName;
            }
            set
            {
                mAutomationName = value;
                RaisePropertyChanged(nameof(AutomationName));
            }
        }

        public TestCase TestCase
        {
            get
            {
                return mTestCase;
            }
            set
            {

                mTestCase = value;
                RaisePropertyChanged(nameof(TestCase));
            }
        }

        public ObservableCollection<TestCaseRun> TestCaseResults
        {
            get
            {
                return mTestCaseResults;
            }
            set
            {
                mTestCaseResults = value;
                RaisePropertyChanged(nameof(TestCaseResults));
            }
        }

        public ObservableCollection<EnvironmentItemModel> Environments
        {
            get
            {
                return mEnvironments;
            }
            set
            {
                mEnvironments = value;
                RaisePropertyChanged(nameof(Environments));
            }
        }

        public new TestCaseItemModel Model
        {
            get => mModel;
            set
            {
                mModel = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        /// <summary>
        /// The getter reads the model's name, not a local field. The setter validates before
        /// renaming and reports failures by both showing a message and throwing.
        /// </summary>
        public new string Name
        {
            get => Model?.Name;
            set
            {
                // An unchanged name is accepted silently. This also lets LoadTestCaseDetails
                // assign the current name without triggering the duplicate check.
                if (Name == value)
                {
                    return;
                }

                // Without a parent there are no sibling names to compare against, so the rename is
                // ignored.
                if (Model?.Parent is null)
                {
                    return;
                }

                var message = string.Empty;
                if (string.IsNullOrWhiteSpace(value))
                {
                    message = TEST_CASE_NAME_EMPTY;
                }
                else if (Model.Parent.Items.Any(item => item.Name.Trim().Equals(value.Trim(), StringComparison.InvariantCultureIgnoreCase)))
                {
                    message = string.Format(TEST_CASE_NAME_ALREADY_EXISTS, value);
                }

                if (!string.IsNullOrWhiteSpace(message))
                {
                    mMessageService.ShowMessage(message);
                    // Throwing lets a binding with exception validation keep the old value;
                    // Model.Name is left unchanged.
                    throw new InvalidDataException(message);
                }

                Model.Name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public Visibility DetailsPanelVisibility
        {
            get
            {
                return mDetailsPanelVisibility;
            }
            set
            {
                // Showing the details panel forces the overview tab on. Conversely,
                // IsOverviewSelected = false collapses the panel. Neither setter calls back into
                // the other's triggering branch, so there is no loop.
                if (value == Visibility.Visible)
                {
                    IsOverviewSelected = true;
                }
                mDetailsPanelVisibility = value;
                RaisePropertyChanged(nameof(DetailsPanelVisibility));
            }
        }

        public bool IsOverviewSelected
        {
            get
            {
                return mIsOverviewSelected;
            }
            set
            {
                if (!value)
                {
                    DetailsPanelVisibility = Visibility.Collapsed;
                }
                mIsOverviewSelected = value;
                RaisePropertyChanged(nameof(IsOverviewSelected));
            }
        }

        public bool IsResultsSelected
        {
            get
            {
                return mIsResultsSelected;
            }
            set
            {
                mIsResultsSelected = value;
                RaisePropertyChanged(nameof(IsResultsSelected));
                // IsOverviewSelected is re-announced so views bound to both tab flags re-read it
                // when results become selected.
                RaisePropertyChanged(nameof(IsOverviewSelected));
            }
        }

        public ICollectionView SetupAutomations => mSetupAutomations;

        public ICollectionView CleanupAutomations => mCleanupAutomations;

        /// <summary>
        /// Pass-through to the test case. Writes are dropped while no test case is loaded, and
        /// reads then return null.
        /// </summary>
        public ComponentIdentity SetupAutomationId
        {
            get => TestCase?.SetupAutomationId;
            set
            {
                if (TestCase is null)
                {
                    return;
                }
                TestCase.SetupAutomationId = value;
                RaisePropertyChanged(nameof(SetupAutomationId));
            }
        }

        public ComponentIdentity CleanupAutomationId
        {
            get => TestCase?.CleanupAutomationId;
            set
            {
                if (TestCase is null)
                {
                    return;
                }
                TestCase.CleanupAutomationId = value;
                RaisePropertyChanged(nameof(CleanupAutomationId));
            }
        }

        /// <summary>
        /// Reads as false when no test case is loaded.
        /// </summary>
        public bool IgnoreResults
        {
            get => TestCase?.IgnoreResults ?? false;
            set
            {
                if (TestCase is null)
                {
                    return;
                }
                TestCase.IgnoreResults = value;
                RaisePropertyChanged(nameof(IgnoreResults));
            }
        }

        /// <summary>
        /// Rebuilt by LoadSupportedEnvironments without a change notification of its own.
        /// LoadTestCaseDetails raises it afterwards.
        /// </summary>
        public ObservableCollection<EnvironmentItemModel> SupportedEnvironments { get; set; }

        public ContentControl AIBannerContent
        {
            get { return mAIBannerContent; }
            set
            {
                mAIBannerContent = value;
                RaisePropertyChanged(nameof(AIBannerContent));
            }
        }

        #endregion
        #region ################ Commands ################
        /// <summary>
        /// Gets the command that is used to open the designer of the shown automation
        /// </summary>
        public ICommand OpenAutomationCommand { get; }

        public ICommand ShowDetailsCommand { get; }

        public ICommand OpenTestCaseResultsCommand { get; }

        public ICommand LoadedCommand { get; }

        public ICommand ClearTestCaseSetupCommand { get; }

        public ICommand ClearTestCaseCleanupCommand { get; }

        public ICommand EnvironmentsSelectionChangeCommand { get; }
        #endregion

        #region ################ Methods ################
        /// <summary>
        /// Only a Reset reloads the details from the model; other change actions are ignored.
        /// </summary>
        public override void RefreshContents(NotifyItemsChangedAction action)
        {
            if (action == NotifyItemsChangedAction.Reset)
            {
                LoadTestCaseDetails();
            }
        }

        /// <summary>
        /// Each service is nulled after unsubscribing, so a second Dispose skips the removal. The
        /// AI banner handler and both collection views are released even if LoadExecute never ran.
        /// </summary>
        public override void Dispose()
        {
            if (mTestExplorerRuntimeService != null)
            {
                mTestExplorerRuntimeService.TestCaseRunCompleted -= TestExplorerRuntimeService_TestCaseRunCompleted;
                mTestExplorerRuntimeService = null;
            }
            if (mTestExplorerIndexService != null)
            {
                mTestExplorerIndexService.TestCaseSaved -= TestExplorerIndexService_TestCaseSaved;
                mTestExplorerIndexService = null;
            }
            if (mEnvironmentOverrideService != null)
            {
                mEnvironmentOverrideService.EnvironmentsChanged -= OnEnvironmentsChanged;
                mEnvironmentOverrideService = null;
            }
            mEventAggregator?.UnregisterHandler<AIBannerDismissedMessage>(AIBannerDismissedHandler);
            mSetupAutomations?.Dispose();
            mCleanupAutomations?.Dispose();
            base.Dispose();
        }

        protected internal void OpenAutomationExecute(object parameter)
        {
            // The designer is opened by the string form of the parameter, normally the
            // ComponentIdentity allowed by OpenAutomationCanExecute.
            mDesignerIndexService.OpenDesigner(parameter.ToString(), true);
        }

        protected internal bool OpenAutomationCanExecute(object parameter)
        {
            var id = parameter as ComponentIdentity;
            if (id is null)
            {
                return false;
            }

            if (ComponentIdentity.IsNullOrEmpty(id))
            {
                return false;
            }

            return true;
        }

        protected internal void ShowDetailsExecute(object parameter)
        {
            DetailsPanelVisibility = Visibility.Visible;
        }

        protected internal void OpenTestCaseResultsExecute(object parameter)
        {
            // Parameters that are not a TestCaseRun are ignored. Otherwise the results tab is
            // shown with that run selected.
            var testResult = parameter as TestCaseRun;
            if (testResult is not null)
            {
                IsResultsSelected = true;
                SelectedItem = testResult;
            }
        }

        /// <summary>
        /// Runs when this test case is saved. The first run in TestCaseResults is stamped with the
        /// current time and handed to the result manager. Only if the manager reports the update
        /// succeeded is the model reset to NotStarted and that status persisted. A null or empty
        /// results list leaves everything untouched.
        /// </summary>
        protected internal void UpdateTestRunLastModifiedTime()
        {
            if (TestCaseResults is null || TestCaseResults.Count == 0)
                return;

            var firstRunItem = TestCaseResults.FirstOrDefault();
            if (firstRunItem is not null)
            {
                firstRunItem.TestCaseModifiedTime = DateTime.Now;
            }

            var updated = mTestCaseResultManager.UpdateTestCaseModifiedTime(Model.TestCase.AutomationId, Model.TestCase.TestCaseId, firstRunItem);
            if (!updated)
                return;

            Model.ExecutionState = ExecutionState.NotStarted;
            Model.ExecutionStatus = ExecutionStatus.NotStarted;
            mTestCaseManager.UpdateTestCaseStatus(Model.TestCase.AutomationId, Model.TestCase.TestCaseId, Model.ExecutionStatus);
        }

        protected internal void LoadExecute(object parameter)
        {
            // Loaded can fire more than once for the same view model. The flag prevents rebuilding
            // the views and subscribing the handlers twice, which would double every event
            // callback.
            if (mIsInitialized)
            {
                return;
            }
            mIsInitialized = true;

            // Wraps the artifact provider's setup automation list in a disposable view, released
            // in Dispose.
            mSetupAutomations = new DisposableCollectionView(mTestArtifactsProviderService.Model.SetupAutomations);

            mCleanupAutomations = new DisposableCollectionView(mTestArtifactsProviderService.Model.CleanupAutomations);

            // A new collection over the provider's environment items. Selection changes set
            // IsSelected on those shared items, while adding or removing entries here does not
            // change the provider's list.
            mEnvironments = new ObservableCollection<EnvironmentItemModel>(mTestArtifactsProviderService.Model.Environments);


            // The backing fields were set directly, so bindings are told explicitly.
            RaisePropertyChanged(nameof(SetupAutomations));
            RaisePropertyChanged(nameof(CleanupAutomations));
            RaisePropertyChanged(nameof(Environments));

            mTestExplorerRuntimeService.TestCaseRunCompleted += TestExplorerRuntimeService_TestCaseRunCompleted;
            mTestExplorerIndexService.TestCaseSaved += TestExplorerIndexService_TestCaseSaved;
            mEnvironmentOverrideService.EnvironmentsChanged += OnEnvironmentsChanged;
        }

        protected internal bool ClearCanExecute(object parameter)
        {
            if (parameter is not ComponentIdentity id)
            {
                return false;
            }

            if (ComponentIdentity.IsNullOrEmpty(id))
            {
                return false;
            }

            return true;
        }

        protected internal void ClearTestCaseSetupExecute(object parameter)
        {
            SetupAutomationId = ComponentIdentity.Empty;
        }

        protected internal void ClearTestCaseCleanupExecute(object parameter)
        {
            CleanupAutomationId = ComponentIdentity.Empty;
        }

        /// <summary>
        /// Choosing the default environment resets the selection so that only default entries stay
        /// selected. For example, with default D and A selected, picking D leaves only D selected.
        /// ReloadEnvironments then stores an empty list on the test case, and
        /// LoadSupportedEnvironments re-selects D because the list is empty. Any other parameter
        /// type throws.
        /// </summary>
        protected internal void EnvironmentsSelectionChangeExecute(object parameter)
        {
            if (parameter is EnvironmentItemModel selected)
            {
                if (selected.Default)
                {
                    mEnvironments.ForEach(env => env.IsSelected = env.Default);
                }
                ReloadEnvironments();
            }
            else
            {
                throw new ArgumentException("parameter is not of type EnvironmentItemModel");
            }
        }

        /// <summary>
        /// Creates a new sub-automation through the helper and assigns it to the setup or cleanup
        /// slot named by the AutomationScope parameter. A non-scope parameter or a null component
        /// does nothing. A scope other than the two handled ones creates the component but assigns
        /// it nowhere.
        /// </summary>
        protected internal override void CreateAutomationExecute(object parameter)
        {
            if (parameter is not AutomationScope scope)
            {
                return;
            }

            var component = mScopedMemberModelHelper.CreateSubAutomationComponent(new ComponentIdentity(UnitTestDesignerId));
            if (component == null)
            {
                return;
            }

            switch (scope)
            {
                case AutomationScope.TestCaseSetup:
                    SetupAutomationId = component;
                    break;
                case AutomationScope.TestCaseCleanup:
                    CleanupAutomationId = component;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The banner is shown only for a NewlyGenerated test case. In every other state the
        /// content is cleared and no dismiss handler is registered. The banner control is requested
        /// with the test case id, which the dismiss message later carries back.
        /// </summary>
        private void InitializeAIBanner()
        {
            if (TestCase.AIGenerationStatus != AIGenerated.NewlyGenerated)
            {
                AIBannerContent = null;
                return;
            }
            mEventAggregator.RegisterHandler<AIBannerDismissedMessage>(AIBannerDismissedHandler);
            AIBannerContent = mControlService.GetControl<IAIBannerControl>(TestCase.TestCaseId);
        }

        /// <summary>
        /// Dismiss messages arrive through the shared event aggregator, so only one whose Id
        /// matches this test case is handled. It marks the test case Generated and saves it, so a
        /// later InitializeAIBanner for it clears the banner instead of showing it.
        /// </summary>
        protected internal void AIBannerDismissedHandler(AIBannerDismissedMessage message)
        {
            if (TestCase is null)
            {
                return;
            }

            if (message.Id != TestCase.TestCaseId)
            {
                return;
            }

            TestCase.AIGenerationStatus = AIGenerated.Generated;
            mTestCaseManager.SaveTestCase(TestCase.AutomationId, TestCase);
        }

        /// <summary>
        /// Any completed run reloads this test case's results. The reload goes through the UI
        /// thread invoker because it changes the bound TestCaseResults collection.
        /// </summary>
        private void TestExplorerRuntimeService_TestCaseRunCompleted(object sender, TestCaseRunEventArgs e)
            => mUiThreadInvoker.Invoke(new Action(LoadTestCaseResults), Array.Empty<object>());

        private void TestExplorerIndexService_TestCaseSaved(object sender, TestCaseSavedEventArgs e)
        {
            // Saves of other test cases are ignored by comparing ids.
            if (e.TestCase?.TestCaseId != Model?.Id)
            {
                return;
            }
            UpdateTestRunLastModifiedTime();
        }

        /// <summary>
        /// Needs both the parent id and the model id. The list is cleared before the fetch, so a
        /// null result set leaves it empty. The first run returned is selected, or null if there
        /// are none.
        /// </summary>
        private void LoadTestCaseResults()
        {
            if (Model?.Parent?.Id == null || Model.Id == null)
                return;

            TestCaseResults.Clear();
            var testCaseResultSet = mTestCaseResultManager.GetTestCaseResultSet(Model.TestCase.AutomationId, Model.TestCase.TestCaseId);
            if (testCaseResultSet is null)
                return;

            TestCaseResults.AddRange(testCaseResultSet.TestCaseResults);
            SelectedItem = TestCaseResults.FirstOrDefault();
        }

        /// <summary>
        /// Derives each environment's IsSelected from the ids stored on the test case. Example:
        /// stored [A] gives A selected and default D unselected. Stored [] gives D selected and all
        /// others unselected, so an empty stored list means "default only". The selected items are
        /// then copied into SupportedEnvironments.
        /// </summary>
        private void LoadSupportedEnvironments()
        {
            mEnvironments.ForEach(env =>
            {
                if (env.Default && !TestCase.SupportedEnvironments.Any())
                {
                    env.IsSelected = true;
                }
                else
                {
                    env.IsSelected = TestCase.SupportedEnvironments.Contains(env.Id);
                }
            });

            SupportedEnvironments = new ObservableCollection<EnvironmentItemModel>(mEnvironments.Where(env => env.IsSelected));
        }

        /// <summary>
        /// Refreshes the list from the provider after the environments change, then reapplies the
        /// selection. Modified-state notifications are paused for the rebuild and resumed in
        /// finally even if the reload throws.
        /// </summary>
        private void OnEnvironmentsChanged(object sender, EventArgs e)
        {
            try
            {
                PauseModifiedStateNotifications();
                mEnvironments.Clear();
                mEnvironments.AddRange(mTestArtifactsProviderService.Model.Environments);
                ReloadEnvironments();
            }
            finally
            {
                ResumeModifiedStateNotifications();
            }
        }

        /// <summary>
        /// Default environments are never stored; only selected non-default ids are written back.
        /// Afterwards IsSelected and SupportedEnvironments are re-derived from that stored list.
        /// </summary>
        private void ReloadEnvironments()
        {
            TestCase.SupportedEnvironments.Clear();
            TestCase.SupportedEnvironments.AddRange(
                    mEnvironments.Where(env => env.IsSelected && !env.Default).Select(env => env.Id)
                );

            LoadSupportedEnvironments();
        }

        /// <summary>
        /// Returns null for anything that is not a TestCaseItemModel, or when the model has no test
        /// case. Model is assigned before the check, so it stays set even when null is returned.
        /// </summary>
        protected internal override TestExplorerItemModel InitializeData(TestExplorerItemModel testExplorerItemModel)
        {
            if (testExplorerItemModel is not TestCaseItemModel testCaseItemModel)
                return null;

            Model = testCaseItemModel;
            if (!LoadTestCaseDetails())
                return null;

            return Model;

        }

        /// <summary>
        /// TestCase is assigned first because the Name setter's parent check and the setup, cleanup
        /// and ignore properties all read through it. The trailing notifications cover properties
        /// whose setters are not called here but whose values changed with the new test case.
        /// </summary>
        private bool LoadTestCaseDetails()
        {
            TestCase = Model.TestCase;
            if (TestCase is null)
                return false;

            // Goes through the validated Name setter. It returns early when the model already
            // carries this name.
            Name = Model.TestCase.TestCaseName;
            AutomationName = Model.Parent?.Name;

            LoadTestCaseResults();
            LoadSupportedEnvironments();
            InitializeAIBanner();

            RaisePropertyChanged(nameof(Name));
            RaisePropertyChanged(nameof(TestCase));
            RaisePropertyChanged(nameof(SetupAutomationId));
            RaisePropertyChanged(nameof(CleanupAutomationId));
            RaisePropertyChanged(nameof(IgnoreResults));
            RaisePropertyChanged(nameof(SupportedEnvironments));
            return true;
        }
        #endregion

        #region ################ Class Members & Constants ################
        private string mAutomationName;
        private TestCase mTestCase;
        private TestCaseRun mSelectedItem;
        private TestCaseItemModel mModel;
        private bool mIsOverviewSelected;
        private bool mIsResultsSelected;
        /// <summary>
        /// The details panel starts collapsed until ShowDetailsCommand makes it visible.
        /// </summary>
        private Visibility mDetailsPanelVisibility = Visibility.Collapsed;
        protected DisposableCollectionView mSetupAutomations;
        protected DisposableCollectionView mCleanupAutomations;
        /// <summary>
        /// Set by LoadExecute on its first run so later Loaded events skip the setup.
        /// </summary>
        protected internal bool mIsInitialized;
        private IDesignerIndexService mDesignerIndexService;
        private readonly ITestCaseResultManager mTestCaseResultManager;
        private readonly IUIThreadInvoker mUiThreadInvoker;
        /// <summary>
        /// Not readonly because Dispose clears it after unsubscribing; the same applies to the
        /// index and environment override services.
        /// </summary>
        private ITestExplorerRuntimeService mTestExplorerRuntimeService;
        private ITestExplorerIndexService mTestExplorerIndexService;
        /// <summary>
        /// Starts as an empty collection so LoadTestCaseResults can clear and fill it without
        /// creating a new one.
        /// </summary>
        private ObservableCollection<TestCaseRun> mTestCaseResults = new ObservableCollection<TestCaseRun>();
        private ObservableCollection<EnvironmentItemModel> mEnvironments;
        private readonly ITestArtifactsProviderService mTestArtifactsProviderService;
        private readonly ITestCaseManager mTestCaseManager;
        private readonly IMessageService mMessageService;
        private IEnvironmentOverrideService mEnvironmentOverrideService;
        private readonly IScopedMemberModelHelper mScopedMemberModelHelper;
        private readonly IControlService mControlService;
        private readonly IEventAggregator mEventAggregator;

        protected internal const string TEST_CASE_NAME_EMPTY = "The test case name is empty.";
        /// <summary>
        /// {0} is filled with the name the user tried to assign.
        /// </summary>
        protected internal const string TEST_CASE_NAME_ALREADY_EXISTS = "The test case name '{0}' already exists.";
        private ContentControl mAIBannerContent;
        #endregion
    }
}
