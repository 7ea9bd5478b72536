/*
 * A view model that lists one run result per test case under an automation item and lets the user
 * jump to the selected case's overview or results view. InitializeData stores the
 * AutomationItemModel and builds the list. After that, every TestCaseRunCompleted event from the
 * runtime service rebuilds the list on the UI thread through the invoker. LoadTestCaseResults asks
 * the result manager for each child item's result set, keeps the first run of each set, skips
 * items without runs, and selects the first entry. Both commands pass the selected result's test
 * case id to the index service. The run-completed subscription made in the constructor is removed
 * in Dispose.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Design.Services;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;

namespace Torrovio.Testing.Design.ViewModels
{
    [Service(typeof(TestAutomationResultsViewModel), ServiceType.Transient, SupportedContainers.RaltaRix)]
    public class TestAutomationResultsViewModel : BaseTestViewModel
    {        
        #region Private fields
        private readonly ITestCaseResultManager mTestCaseResultManager;
        private readonly ITestExplorerIndexService mTestExplorerIndexService;
        /// <summary>
        /// Not readonly so that Dispose can null it after unsubscribing; the null check there makes
        /// a second Dispose do nothing.
        /// </summary>
        private ITestExplorerRuntimeService mTestExplorerRuntimeService;
        private readonly IUIThreadInvoker mUiThreadInvoker;
        private AutomationItemModel mModel;
        private TestCaseResultItemModel mSelectedItem;
        #endregion

        #region Constructor
        /// <summary>
        /// Sets only a sample model and no services, so no commands or run-completed subscription
        /// exist on this instance.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public TestAutomationResultsViewModel()
        {
            Model = new AutomationItemModel()
            {
                Name = "Find customer"
            };
        }
        public TestAutomationResultsViewModel(ICommandFactory commandFactory, ITestCaseResultManager testCaseResultManager, ITestExplorerIndexService testExplorerIndexService, ITestExplorerRuntimeService testExplorerRuntimeService, IUIThreadInvoker uiThreadInvoker, IDesignerIndexService designerIndexService)
            : base(commandFactory, designerIndexService, testExplorerIndexService)
        {
            mTestCaseResultManager = testCaseResultManager;
            mTestExplorerIndexService = testExplorerIndexService;
            mTestExplorerRuntimeService = testExplorerRuntimeService;
            mUiThreadInvoker = uiThreadInvoker;
            OpenTestCaseOverviewCommand = commandFactory.CreateCommand(OpenTestCaseOverviewExecute, null);
            OpenTestCaseResultsViewCommand = commandFactory.CreateCommand(OpenTestCaseResultsViewExecute, null);
            // The runtime service's event holds a reference to this instance until Dispose removes
            // the handler.
            mTestExplorerRuntimeService.TestCaseRunCompleted += TestExplorerRuntimeService_TestCaseRunCompleted;
        }
        #endregion
        public override void Dispose()
        {
            if (mTestExplorerRuntimeService != null)
            {
                mTestExplorerRuntimeService.TestCaseRunCompleted -= TestExplorerRuntimeService_TestCaseRunCompleted;
                mTestExplorerRuntimeService = null;
            }
           base.Dispose();
        }
        #region Public properties
        /// <summary>
        /// Get-only; the same instance is cleared and refilled, so bindings stay attached to a
        /// single collection.
        /// </summary>
        public ObservableCollection<TestCaseResultItemModel> TestCaseResults { get; } = new ObservableCollection<TestCaseResultItemModel>();
        public TestCaseResultItemModel SelectedItem
        {
            get => mSelectedItem;
            set
            {
                mSelectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }
        public AutomationItemModel Model
        {
            get
            {
                return mModel;
            }
            set
            {
                mModel = value;
                RaisePropertyChanged(nameof(Model));
            }
        }
        public ICommand OpenTestCaseOverviewCommand { get; }
        public ICommand OpenTestCaseResultsViewCommand { get; } 
        #endregion

        #region Protected Internal methods
        protected internal void OpenTestCaseOverviewExecute(object parameter)
        {  
            if (SelectedItem == null)
            {
                return;
            }
            // Without a selection the command does nothing.
            mTestExplorerIndexService.NotifySelectionChanged(SelectedItem.TestCaseResult.TestCaseId);
        }
        protected internal void OpenTestCaseResultsViewExecute(object parameter)
        {
            if (SelectedItem == null)
            {
                return;
            }
            mTestExplorerIndexService.NotifyTestCaseResultsViewActivated(SelectedItem.TestCaseResult.TestCaseId);
        }
        #endregion        
        #region Event Handlers
        /// <summary>
        /// The event arguments are not used, so any completed run rebuilds the whole list. The
        /// rebuild goes through the UI thread invoker because a bound ObservableCollection is
        /// changed in place.
        /// </summary>
        private void TestExplorerRuntimeService_TestCaseRunCompleted(object sender, TestCaseRunEventArgs e)
        {
            mUiThreadInvoker.Invoke(LoadTestCaseResults);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Example: for a model with three items where only the second has a result set with runs,
        /// the list ends with one entry, and that entry is selected. With no runs at all, the list
        /// is empty and SelectedItem becomes null.
        /// </summary>
        private void LoadTestCaseResults()
        {
            if (Model == null)
            {
                return;
            }
            TestCaseResults.Clear();
            foreach(TestExplorerItemModel item in Model.Items)
            {
                TestCaseResultSet? testCaseResultSet =  mTestCaseResultManager.GetTestCaseResultSet(Model.Id,item.Id);
                // Only the first run of each result set is shown; a missing set or an empty run
                // list gives null, and that item is skipped.
                TestCaseRun? run = testCaseResultSet?.TestCaseResults.FirstOrDefault();
                if(run== null)
                {
                    continue;
                }
                TestCaseResultItemModel itemModel = new TestCaseResultItemModel()
                {
                    TestCaseName = item.Name,
                    TestCaseResult = run
                };
                TestCaseResults.Add(itemModel);
            }
            SelectedItem = TestCaseResults.FirstOrDefault();
        }
        #endregion

        /// <summary>
        /// For anything that is not an AutomationItemModel, the method returns null and leaves
        /// Model and the results unchanged.
        /// </summary>
        protected internal override TestExplorerItemModel? InitializeData(TestExplorerItemModel testExplorerItemModel)
        {
            var model = testExplorerItemModel as AutomationItemModel;
            if (model == null)
            {
                return null;
            }
            Model = model;
            LoadTestCaseResults();

            return Model;
        }
    }
}
