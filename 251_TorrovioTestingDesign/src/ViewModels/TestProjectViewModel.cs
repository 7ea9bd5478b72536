using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Torrovio.RaltaRix;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Services;
using RaltaRix.Design;

namespace Torrovio.Testing.Design.ViewModels
{
    /// <summary>
    /// Represents the view model for a test project in the specified command factory context.
    /// </summary>
    [Service(typeof(TestProjectViewModel), ServiceType.Transient, SupportedContainers.ALL)]
    public class TestProjectViewModel : BaseTestViewModel
    {
        #region Fields

        /// <summary>
        /// Represents the model of the 'TestExplorerItemModel'.
        /// </summary>
        private TestExplorerItemModel mModel;

        /// <summary>
        /// Represents the automations collection.
        /// </summary>
        private DisposableCollectionView mAutomationsWithoutTestCases;

        /// <summary>
        /// Represents the test cases collection.
        /// </summary>
        private DisposableCollectionView mIgnoredTestCases;

        /// <summary>
        /// The designer index service to open test cases through.
        /// </summary>
        private readonly IDesignerIndexService mDesignerIndexService;

        /// <summary>
        /// The TestService to use for jumping to test automations
        /// </summary>
        private readonly ITestExplorerIndexService mTestExplorerIndexService;

        /// <summary>
        /// Search criteria for the list of test automations.
        /// </summary>
        private string mAutomationsSearchText = string.Empty;

        /// <summary>
        /// Search criteria for the list of test cases.
        /// </summary>
        private string mTestCaseSearchText = string.Empty;

        /// <summary>
        /// The description/overview to be shown for the project item
        /// </summary>
        private string mDescription;

        #endregion // Fields

        #region Constructor&Destructor

        /// <summary>
        /// Initializes a new instance of the 'TestProjectViewModel' class for design purposes only.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public TestProjectViewModel()
        {
            // Set the model property.
            mModel = new TestExplorerItemModel { Name = "Demo Project" };

            // Initialize the automations collection.
            List<AutomationItemModel> lAutomations = new List<AutomationItemModel>
                                                         {
                                                             new AutomationItemModel { Name = "abc" },
                                                             new AutomationItemModel { Name = "abc2" }
                                                         };

            // No filter is attached here, so every sample automation stays listed whatever the
            // search text is. IgnoredTestCases stays null in this constructor.
            mAutomationsWithoutTestCases = new DisposableCollectionView(lAutomations);
        }

        /// <summary>
        /// Initializes a new instance of the 'TestProjectViewModel' class.
        /// </summary>
        /// <param name="commandFactory">A command factory.</param>
        /// <param name="designerIndexService">An instance of the <see cref="IDesignerIndexService"/> interface.</param>
        /// <param name="testExplorerIndexService">An instance of the <see cref="ITestExplorerIndexService"/> interface.</param>
        public TestProjectViewModel(ICommandFactory commandFactory , IDesignerIndexService designerIndexService, ITestExplorerIndexService testExplorerIndexService) : base(commandFactory, designerIndexService, testExplorerIndexService)
        {
            mDesignerIndexService = designerIndexService;
            mTestExplorerIndexService = testExplorerIndexService;

            // Commands
            OpenAutomationCommand = commandFactory.CreateCommand(OpenAutomationExecute);
            // Both commands are created once per instance. Reloading the lists replaces the
            // collection views but keeps these commands.
            OpenTestCaseCommand   = commandFactory.CreateCommand(OpenTestCaseExecute);
        }

        #endregion // Constructor&Destructor

        #region Properties

        /// <summary>
        /// Gets the command that opens the test automation details.
        /// </summary>
        public ICommand OpenAutomationCommand { get; }

        /// <summary>
        /// Gets the command that opens the test case details.
        /// </summary>
        public ICommand OpenTestCaseCommand { get; }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        public TestExplorerItemModel Model
        {
            get => mModel;
            set
            {
                mModel = value;
                // This raises the change notification on every assignment, even when the same
                // model is assigned again.
                RaisePropertyChanged(nameof(Model));
            }
        }

        /// <summary>
        /// Gets the list of automations without test case associations.
        /// </summary>
        public ICollectionView AutomationsWithoutTestCases => mAutomationsWithoutTestCases;

        /// <summary>
        /// Gets the list of test cases that have ignored results enabled.
        /// </summary>
        public ICollectionView IgnoredTestCases => mIgnoredTestCases;


        /// <summary>
        /// Gets or sets the search text for the list of test automations.
        /// </summary>
        public string AutomationsSearchText
        {
            get => mAutomationsSearchText;
            set
            {
                mAutomationsSearchText = value;
                RaisePropertyChanged(nameof(AutomationsSearchText));
                // The list is null until it has been loaded, so typing before that only stores the
                // text. Refresh runs the filter again over every item.
                AutomationsWithoutTestCases?.Refresh();
            }
        }

        /// <summary>
        /// Gets or sets the search text for the list of test cases.
        /// </summary>
        public string TestCasesSearchText
        {
            get => mTestCaseSearchText;
            set
            {
                mTestCaseSearchText = value;
                RaisePropertyChanged(nameof(TestCasesSearchText));
                // The list is null until InitializeData has loaded it, so the search text is
                // stored and applied on the next load.
                IgnoredTestCases?.Refresh();
            }
        }
        
        /// <summary>
        /// Gets or sets the description/overview
        /// </summary>
        public string Description
        {
            get => mDescription;
            set
            {
                mDescription = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Reloads the project details.
        /// </summary>
        public override void RefreshContents(NotifyItemsChangedAction action)
        {
            // The action is not used. Every change rebuilds both lists as new collection views,
            // with the current search texts.
            this.LoadProjectDetails();
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Initializes the data for the current object.
        /// </summary>
        /// <param name="testExplorerItemModel">The test explorer item model.</param>
        /// <returns>The updated test explorer item model.</returns>
        protected internal override TestExplorerItemModel InitializeData(TestExplorerItemModel testExplorerItemModel)
        {
            // Only projects and folders are accepted. Any other item returns null and leaves
            // Model, Description and both lists unchanged.
            if ((!(testExplorerItemModel is ProjectItemModel) && !(testExplorerItemModel is FolderItemModel)))
            {
                return null;
            }

            this.Model = testExplorerItemModel;
            // Description shows the text form of the item type, not the item name.
            this.Description = testExplorerItemModel.ItemType.ToString();

            // This must run after Model is set, because both loaders read Model.Items.
            LoadProjectDetails();

            // Returns the same instance that was passed in.
            return this.Model;
        }

        /// <summary>
        /// Loads and sets the list of test automations that have no valid test cases.
        /// </summary>
        private void LoadAutomationsWithoutTestCases()
        {
            // Load the list.
            mAutomationsWithoutTestCases =
                new DisposableCollectionView(Model.Items.Flatten(x => x.Items).OfType<AutomationItemModel>()
                                                  .Where(x => x.Items.Count == 0).Select(x => x.Clone()).ToList());

            // Set a filter for the search.
            mAutomationsWithoutTestCases.Filter = OnAutomationsFilter;

            // Each load creates a new view object, so bindings see the new list only through this
            // notification. An automation with zero child items counts as having no test cases.
            RaisePropertyChanged(nameof(AutomationsWithoutTestCases));
        }

        /// <summary>
        /// Loads and sets the list of test cases that have ignored results enabled.
        /// </summary>
        private void LoadIgnoredTestCases()
        {
            // Load the list.
            mIgnoredTestCases =
                new DisposableCollectionView(Model.Items.Flatten(x => x.Items).OfType<TestCaseItemModel>().Where(x => x.TestCase.IgnoreResults == true)
                                                  .Select(x => new IgnoredTestCaseModel { AutomationName = x.Parent.Name, TestCaseName = x.TestCase.TestCaseName, TestCaseId = x.TestCase.TestCaseId }).ToList());

            // Set a filter for the search.
            mIgnoredTestCases.Filter = OnTestCasesFilter;

            // Every test case listed here must have a Parent, because its name is copied into the
            // row. The list is a new object, so bindings pick it up through this notification.
            RaisePropertyChanged(nameof(IgnoredTestCases));
        }

        /// <summary>
        /// Opens the test automation details.
        /// </summary>
        /// <param name="parameter">The 'AutomationItemModel' instance.</param>
        /// <exception cref="ArgumentException">Parameter is not of type 'AutomationItemModel'.</exception>
        protected internal void OpenAutomationExecute(object parameter)
        {
            // Don't execute if nothing has been passed.
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));


            // Check if parameter is of type 'AutomationItemModel'.
            if (!(parameter is AutomationItemModel lModel))
                throw new ArgumentException("parameter is not of type 'AutomationItemModel'.");

            // Open the automation.
            mDesignerIndexService.OpenDesigner(lModel.Id.ToString(),true);
        }

        /// <summary>
        /// Opens the test case details.
        /// </summary>
        /// <param name="parameter">The 'ComponentIdentity' instance.</param>
        protected internal void OpenTestCaseExecute(object parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));

            // Any parameter other than a ComponentIdentity throws instead of being ignored.
            if (!(parameter is ComponentIdentity lTestCase))
            {
                throw new ArgumentException("parameter is not of type 'ComponentIdentity'.");
            }
            
            // Test cases open through a selection notification, while automations open through the
            // designer service.
            mTestExplorerIndexService.NotifySelectionChanged(lTestCase);
        }

        /// <summary>
        /// Provides the logic to decide which automation items are visible given the value of 'AutomationsSearchText'.
        /// The automation name must contain the search string.
        /// </summary>
        /// <param name="argument">The automation item model to check if visible.</param>
        protected internal bool OnAutomationsFilter(object argument)
        {
            // Check if the argument is of type 'AutomationItemModel'.
            if (!(argument is AutomationItemModel lModel))
                throw new ArgumentException("Item is not of type 'AutomationItemModel'.");

            // The item should be visible if no search criteria is provided.
            if (string.IsNullOrWhiteSpace(AutomationsSearchText))
            {
                // Is visible.
                lModel.IsVisible = true;
                // Whitespace-only text counts as no search, so "  " shows every item. Any item
                // that is not an AutomationItemModel throws instead of being hidden.
                return true;
            }
            
            // If no matches found, set value to 'false'.
            // If at least one match is found, set value to 'true'.
            // Match type: invariant culture/case independent.
            bool lMatch = lModel.Name != null && lModel.Name.IndexOf(AutomationsSearchText, StringComparison.OrdinalIgnoreCase) >= 0;

            // Check match.
            if (!lMatch)
            {
                // Hide the item if there is no match.
                lModel.IsVisible = false;
                // A null name never matches. With the search "abc", "ABC2" stays visible and "xyz"
                // is hidden.
                return false;
            }
            
            // Otherwise, set to visible.
            lModel.IsVisible = true;
            // The search text is not trimmed, so " abc" only matches names that contain the
            // leading space.
            return true;
        }

        /// <summary>
        /// Provides the logic to decide which test cases items are visible given the value of 'TestCasesSearchText'.
        /// The test case name must contain the search string.
        /// </summary>
        /// <param name="argument">The ignored test case model to check if visible.</param>
        protected internal bool OnTestCasesFilter(object argument)
        {
            // Check if the argument is of type 'IgnoredTestCaseModel'.
            if (!(argument is IgnoredTestCaseModel lModel))
                throw new ArgumentException($"Argument of {typeof(IgnoredTestCaseModel)} is expected.");

            // The item should be visible if no search criteria is provided.
            if (string.IsNullOrWhiteSpace(TestCasesSearchText))
            {
                // Is visible.
                lModel.IsVisible = true;
                // Whitespace-only text shows every row. Any item that is not an
                // IgnoredTestCaseModel throws.
                return true;
            }
                
            // If no matches found, set value to 'false'.
            // If at least one match is found, set value to 'true'.
            // Match type: invariant culture/case independent.
            bool lMatch = lModel.TestCaseName != null && lModel.TestCaseName.IndexOf(TestCasesSearchText, StringComparison.OrdinalIgnoreCase) >= 0;

            // Check match.
            if (!lMatch)
            {
                // Hide the item if there is no match.
                lModel.IsVisible = false;
                // Only TestCaseName is searched, so typing an automation name hides rows whose
                // test case name lacks it.
                return false;
            }

            // Otherwise, set to visible.
            lModel.IsVisible = true;
            // The search text is not trimmed; for example "login" matches "LoginFlow" but " login"
            // does not.
            return true;
        }

        /// <summary>
        /// Loads the project details.
        /// </summary>
        private void LoadProjectDetails()
        {
            // Load the collections.
            LoadAutomationsWithoutTestCases();
            // Each loader raises its own change. Model is raised afterwards, even though it has
            // not changed.
            LoadIgnoredTestCases();

            // Refresh.
            RaisePropertyChanged(nameof(Model));
        }
        #endregion // Methods
    }
}
