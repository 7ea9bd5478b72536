/*
 * A view model that shows an automation item's test cases in a filterable collection view and lets
 * the user open, delete and drag-reorder them. InitializeData accepts only an AutomationItemModel,
 * stores it as Model, then builds the view, attaches the search filter and clears the search text.
 * Deletes, drops, content edits and signature changes for the same automation id all reload
 * through LoadTestCases. LoadTestCases rebuilds the view from Model.TestCaseSet, sets each outcome
 * condition's ContainsExpectedValue from the compare operator provider, and preselects the first
 * test case. Drag and drop share the "TORROVIO_TEST_CASE_REORDER" format: GetData hands out
 * SelectedItem, and DropData reads it back and asks the explorer service to reorder. The
 * signature-change subscription made in the constructor is removed in Dispose.
 */
using System;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.DragDrop;
using Torrovio.Design.CompareOperators;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Design.Services;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;

namespace Torrovio.Testing.Design.ViewModels
{
    [Service(typeof(TestAutomationOverviewViewModel), ServiceType.Transient, SupportedContainers.RaltaRix)]
    public class TestAutomationOverviewViewModel : BaseTestViewModel, IDragDropSource, IDragDropTarget
    {   
        #region Private Fields
        /// <summary>
        /// {0} receives the selected test case's name in the delete confirmation.
        /// </summary>
        private const String DELETE_TEST_CASE = "Do you wish to delete {0} test case?";
        private readonly ITestExplorerIndexService mTestExplorerIndexService;
        private readonly IMessageService mMessageService;
        private readonly ITestExplorerService mTestExplorerService;
        private readonly ICompareOperatorProvider mCompareOperatorProvider;  
        /// <summary>
        /// Not readonly so that Dispose can null it after unsubscribing; the null check there makes
        /// a second Dispose do nothing.
        /// </summary>
        private ITestCaseChangeService mTestCaseChangeService;
        private AutomationItemModel mModel;
        private TestCase mSelectedItem;
        /// <summary>
        /// Replaced by a new view on each load rather than updated, so bindings only see the new
        /// view when the TestCases property change is raised.
        /// </summary>
        private CollectionView mTestCases;
        /// <summary>
        /// Starts empty, so the filter lets every test case through until the user types.
        /// </summary>
        private String mTestCasesSearchText = String.Empty;
        #endregion

        #region Constructor    
        /// <summary>
        /// Leaves every service null: no commands and no event subscription exist on an instance
        /// built this way.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public TestAutomationOverviewViewModel()
        {
            
        }
        public TestAutomationOverviewViewModel(ICommandFactory commandFactory, ITestExplorerIndexService testExplorerIndexService, IMessageService messageService, ITestExplorerService testExplorerService, ITestCaseChangeService testCaseChangeService, IDesignerIndexService designerIndexService, ICompareOperatorProvider compareOperatorProvider)
            : base(commandFactory, designerIndexService, testExplorerIndexService)
        {
            mTestExplorerIndexService = testExplorerIndexService;
            mMessageService = messageService;
            mTestExplorerService = testExplorerService;
            mTestCaseChangeService = testCaseChangeService;
            mCompareOperatorProvider = compareOperatorProvider;

            OpenTestCaseCommand = commandFactory.CreateCommand(OpenTestCaseExecute, null);
            DeleteTestCaseCommand = commandFactory.CreateCommand(DeleteTestCaseExecute, null);
            // The service's event holds a reference to this instance until Dispose removes the
            // handler.
            mTestCaseChangeService.AutomationSignatureChanged += TestCaseRepairService_AutomationSignatureChanged;
        }   
        #endregion

        #region Public properties   
        public CollectionView TestCases { get { return mTestCases; } }
        public AutomationItemModel Model
        {
            get => mModel;
            set
            {
                mModel = value;
                RaisePropertyChanged(nameof(Model));
            }
        }
        public TestCase SelectedItem
        {
            get => mSelectedItem;
            set
            {
                mSelectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }
        public String TestCasesSearchText
        {
            get => mTestCasesSearchText;
            set
            {
                mTestCasesSearchText = value;
                RaisePropertyChanged(nameof(TestCasesSearchText));
                // Refresh re-runs OnTestCasesFilter over the items; the null check is needed
                // because a view exists only after a load has found test cases.
                TestCases?.Refresh();
            }
        }
        public ICommand OpenTestCaseCommand { get; set; }
        public ICommand DeleteTestCaseCommand { get; set; }        
        #endregion

        #region Public methods
        /// <summary>
        /// Only ContentEdited rebuilds the list, and that rebuild also clears the search text;
        /// other actions are ignored.
        /// </summary>
        public override void RefreshContents(NotifyItemsChangedAction action)
        {
            if (action == NotifyItemsChangedAction.ContentEdited)
            {
                InitializeTestCases();
            }
        }
        public override void Dispose()
        {
            if (mTestCaseChangeService != null)
            {
                mTestCaseChangeService.AutomationSignatureChanged -= TestCaseRepairService_AutomationSignatureChanged;
                mTestCaseChangeService = null;
            }
            base.Dispose();
        }
        #endregion

        #region Protected Internal methods
        /// <summary>
        /// Acts as the view's Filter predicate. Blank or whitespace search text shows everything;
        /// otherwise the match is a case-insensitive substring test, so "cust" matches "Find
        /// Customer". Items that are not TestCase throw instead of being hidden.
        /// </summary>
        protected internal Boolean OnTestCasesFilter(object argument)
        {
            var item = argument as TestCase;
            if (item == null)
            {
                throw new ArgumentException("Item is not of type 'TestCase'.");
            }
            if (String.IsNullOrWhiteSpace(TestCasesSearchText))
            {
                return true;
            }
            // Check if pattern exists
            return item.TestCaseName.IndexOf(TestCasesSearchText, StringComparison.OrdinalIgnoreCase) >= 0;
        }
        /// <summary>
        /// Looks for the explorer item whose Id equals the selected test case's id, expands the
        /// automation node, marks that item selected and reports the selection to the index
        /// service. If no item matches, nothing changes.
        /// </summary>
        protected internal void OpenTestCaseExecute(Object parameter)
        {
            var automation = Model.Items;
            var source = automation.FirstOrDefault(item => item.Id == SelectedItem.TestCaseId);
            if (source != null)
            {
                Model.IsExpanded = true;
                source.IsSelected = true;
                mTestExplorerIndexService.NotifySelectionChanged(source.Id);
            }
        }
        /// <summary>
        /// The test case is deleted only after the user confirms. The reload afterwards rebuilds
        /// the view and preselection from the remaining cases.
        /// </summary>
        protected internal void DeleteTestCaseExecute(Object parameter)
        {
            if (SelectedItem == null)
            {
                return;
            }
            if(!mMessageService.ShowMessageConfirmation(String.Format(DELETE_TEST_CASE, SelectedItem.TestCaseName)))
            {
                return;
            }

            mTestExplorerService.DeleteTestCase(SelectedItem.AutomationId, SelectedItem.TestCaseId);
            LoadTestCases();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// The filter is assigned before the search text is reset, so the refresh triggered by that
        /// setter runs against the new view with the filter in place.
        /// </summary>
        private void InitializeTestCases()
        {   
            LoadTestCases();
            if (mTestCases != null)
            {
                mTestCases.Filter = OnTestCasesFilter;
            }                                               
            TestCasesSearchText = String.Empty;
            RaisePropertyChanged(nameof(Model));
        }
        private void LoadTestCases()
        {
            // With no test case set or list, the previous view and selection stay as they were,
            // and no change notification is raised.
            if (Model.TestCaseSet?.TestCases == null)
            {
                return;
            }
            mTestCases = new DisposableCollectionView(Model.TestCaseSet?.TestCases);            

            //Initializing the ContainsExpectedValue member via its relationship for each testcases
            foreach (TestCase testcase in TestCases)
            {
                foreach (OutcomeCondition result in testcase.OutcomeConditions)
                {
                    // Resolves the condition's relationship to an operator. The flag is true only
                    // when an operator is found and it requires a value editor; an unknown
                    // relationship gives false.
                    result.ContainsExpectedValue = mCompareOperatorProvider.GetOperator(result.Relationship)?.ValueEditorRequired ?? false;
                }
            }
            mTestCases.Filter = OnTestCasesFilter;
            //Setting the selected item manually to raise property changed for SelectedItem Binding
            TestCase? selectedItem = mTestCases.FindFirst<TestCase>();
            if (selectedItem != null)
            {
                mSelectedItem = selectedItem;
                RaisePropertyChanged(nameof(SelectedItem));
            }
            RaisePropertyChanged(nameof(TestCases));
        }
        #region Event Handlers        
        private void TestCaseRepairService_AutomationSignatureChanged(Object sender, ItemSelectionChangedEventArgs args)
        {           
            // Ignores signature changes for other automation items, and any that arrive before a
            // model is set.
            if(Model == null || Model.Id != args.Id)
            {
                return;
            }
            // Clearing the view and raising the change first makes bindings drop the old view. If
            // the reload then finds no test cases, TestCases stays null.
            mTestCases = null;
            RaisePropertyChanged(nameof(TestCases));
            LoadTestCases();
        }
        #endregion
        #endregion
        /// <summary>
        /// This format string must match the one DropData reads back.
        /// </summary>
        public void GetData(out string format, out object data)
        {
            format = "TORROVIO_TEST_CASE_REORDER";
            data = SelectedItem;
        }
        public Boolean CanDragData()
        {
            return SelectedItem != null; 
        }
        /// <summary>
        /// Any DataObject dropped on a TestCase is accepted here; whether it actually carries a
        /// test case is checked in DropData.
        /// </summary>
        public Boolean CanDropData(Object dataContext, Object data)
        {
            return dataContext is TestCase && data is DataObject;
        }
        public void DropData(Object dataContext, Object data)
        {
            // Only handle test-case-to-test-case drops
            TestCase? targetTestCase = dataContext as TestCase;
            if (targetTestCase == null) return;

            DataObject? dataObject = data as DataObject;
            if (dataObject == null) return;

            TestCase? sourceTestCase = dataObject.GetData("TORROVIO_TEST_CASE_REORDER") as TestCase;
            // Missing payloads, non-TestCase payloads and drops onto the same test case are
            // ignored.
            if (sourceTestCase == null || sourceTestCase == targetTestCase) return;

            // Both test cases are mapped by reference to their TestCaseItemModel entries in
            // Model.Items, because the reorder call works on item models. If either one is
            // missing, nothing happens.
            TestCaseItemModel? sourceModel = Model?.Items?.OfType<TestCaseItemModel>().FirstOrDefault(i => i.TestCase == sourceTestCase);
            TestCaseItemModel? targetModel = Model?.Items?.OfType<TestCaseItemModel>().FirstOrDefault(i => i.TestCase == targetTestCase);

            if(sourceModel == null || targetModel == null) return;

            mTestExplorerService.ReorderTestCases(sourceModel, targetModel);
            LoadTestCases();
        }
        /// <summary>
        /// For anything that is not an AutomationItemModel, the method returns null and leaves
        /// Model and the list untouched.
        /// </summary>
        protected internal override TestExplorerItemModel? InitializeData(TestExplorerItemModel testExplorerItemModel)
        {
            var model = testExplorerItemModel as AutomationItemModel;
            if (model == null)
            {
                return null;
            }
            Model = model;
            InitializeTestCases();

            return Model;
        }

    }
}
