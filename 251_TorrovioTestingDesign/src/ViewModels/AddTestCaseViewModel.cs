using Torrovio.Core.Shared.ViewModels;
using Torrovio.Core.Shared.Services;
using Torrovio.Testing.Services;
using Torrovio.RaltaRix;
using System;
using System.Windows.Input;
using RaltaRix.Design;

namespace Torrovio.Testing.Design.ViewModels
{
    /// <summary>
    /// A service model for naming a test case.
    /// </summary>
    [Service(typeof(AddTestCaseViewModel), ServiceType.Transient)]
    public class AddTestCaseViewModel : ModelBindableBase, IDialogResultProvider<string>, IDialogInitializer
    {
        private bool mCloseWindow;
        internal object[] mTestSummary;
        private string mName;
        private ComponentIdentity mAutomationId;
        private readonly ITestExplorerItemCreator mTestExplorerItemCreator;

        private const string DEFAULT_BASE_FILENAME = "Testcase";

        private const string TESTCASE_ALREADY_EXISTS = "Test case name already exists";

        private const string HEADER_TEXT = "Add new test case";

        /// <summary>
        /// Initializes a new instance of the <see cref="AddTestCaseViewModel"/> class.
        /// </summary>
        /// <remarks>This constructor is for the IoC only.</remarks>
        /// <param name="commandFactory">Command factory for user's commands.</param>
        /// <param name="testExplorerItemCreator">Test explorer item cretor.</param>
        public AddTestCaseViewModel(ICommandFactory commandFactory, ITestExplorerItemCreator testExplorerItemCreator)
        {
            mTestExplorerItemCreator = testExplorerItemCreator;
            AddCommand = commandFactory.CreateCommand(AddExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
        }

        /// <summary>
        /// Gets or sets the result of add test case dialog, which is the name of the new test case.
        /// </summary>
        public string Result { get; set; }

        /// <inheritdoc/>
        public void InitializeDialog(object arguments = null)
        {
            // Arguments must be a two-element object array: the automation identity first, then a
            // suggested name, which may be null.
            if (arguments is not object[] array)
            {
                throw new ArgumentException($"Expected argument of { typeof(object[])} type.");
            }

            if (array.Length != 2)
            {
                throw new ArgumentException($"Expected to 2 arguments, but received {array.Length}", nameof(arguments));
            }

            // The 'as' cast turns a wrong type into null, so a non-identity first element gets the
            // same error as an empty identity.
            mAutomationId = array[0] as ComponentIdentity;
            if (ComponentIdentity.IsNullOrEmpty(mAutomationId))
            {
                throw new ArgumentException($"Expected first argument of ComponentIdentity type.");
            }

            // A missing, non-string or blank name falls back to the first free default.
            // mAutomationId must already be set, because the uniqueness check reads it.
            Name = array[1] as string;
            if (string.IsNullOrWhiteSpace(Name))
            {
                SetDefaultName();
            }

            // HeaderText never changes; it is raised here so bindings read it once the dialog is
            // initialized.
            RaisePropertyChanged(nameof(HeaderText));
        }

        /// <summary>
        /// Gets the ICommand for adding a test case dialog.
        /// </summary>
        public ICommand AddCommand { get; }

        /// <summary>
        /// Gets the Command for canceling a test case dialog.
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Gets or sets whether the window should be closed.
        /// </summary>
        public bool CloseWindow
        {
            get { return mCloseWindow; }
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        /// <summary>
        /// Gets or sets the name of the test case.
        /// </summary>
        public string Name
        {
            get
            {
                return mName;
            }
            set
            {
                mName = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Gets the Test explorer add dialog header.
        /// </summary>
        public string HeaderText => HEADER_TEXT;

        /// <summary>
        /// AddCommand execute.
        /// </summary>
        /// <param name="parameter">parameter.</param>
        protected internal void AddExecute(object parameter)
        {
            // On failure the dialog stays open and Result keeps its previous value.
            if (!Validate())
            {
                return;
            }

            // Only the trimmed name is returned. Validation also checks the trimmed form, so "
            // Testcase1 " clashes with an existing "Testcase1".
            Result = Name.Trim();
            CloseWindow = true;
        }

        /// <summary>
        /// CancelCommand execute.
        /// </summary>
        /// <param name="parameter">parameter.</param>
        protected internal void CancelExecute(object parameter)
        {
            // Cancel closes without touching Result, so it stays null unless an earlier Add set
            // it.
            CloseWindow = true;
        }

        /// <summary>
        /// Sets the default name for a new test case.
        /// </summary>
        protected internal void SetDefaultName()
        {
            // Tries Testcase1, Testcase2, ... and keeps the first name the automation lacks. With
            // Testcase1 and Testcase2 taken, Name becomes Testcase3. A non-blank Name is left as
            // it is, and the loop only ends when a free name is found.
            int i = 1;
            while (string.IsNullOrWhiteSpace(Name))
            {
                var name = $"{DEFAULT_BASE_FILENAME}{i}";

                if (IsTestCaseNameUnique(name))
                {
                    Name = name;
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Tests if a test case name is unique in an automation.
        /// </summary>
        /// <param name="name">Name of a new test case.</param>
        /// <returns><c>true</c> if name is unique, <c>false</c> if name is not unique.</returns>
        protected internal bool IsTestCaseNameUnique(string name)
        {
            // Checks against mAutomationId, so the answer is only meaningful after
            // InitializeDialog has set it.
            return !mTestExplorerItemCreator.TestCaseExists(mAutomationId, name);
        }

        /// <inheritdoc />
        public override bool Validate()
        {
            bool result = false;

            // The blank check comes first so Trim is never called on a null Name. A valid name
            // raises no error here.
            if (string.IsNullOrWhiteSpace(Name))
            {
                RaiseError(nameof(Name), $"Field is empty");
                result = false;
            }
            else if (!IsTestCaseNameUnique(Name.Trim()))
            {
                RaiseError(nameof(Name), TESTCASE_ALREADY_EXISTS);
                result = false;
            }
            else
            {
                result = true;
            }

            return result;
        }
    }
}
