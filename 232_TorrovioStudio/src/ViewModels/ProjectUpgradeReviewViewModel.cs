using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torrovio.Core.Shared.ViewModels;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Extensions;
using System.Linq;

namespace Torrovio.Studio.ViewModels
{
    /// <summary>
    /// Represents the view model for the ProjectUpgradeReview window.
    /// </summary>
    public class ProjectUpgradeReviewViewModel : BindableBase, IDialogResultProvider<bool>, IDialogInitializer
    {
        /// <summary>
        /// Only the parameterized constructor sets this, so copying needs that constructor.
        /// </summary>
        private readonly IClipboardService mClipboardService;

        /// <summary>
        /// Flag indicating if the window should be closed or not.
        /// </summary>
        private bool mCloseWindow = false;

        #region MHTML Fragments and constants
        /// <summary>
        /// Actions performed header text.
        /// </summary>
        private const string ACTIONS_PERFORMED_HEADER = "Actions performed:";

        /// <summary>
        /// Actions required header text.
        /// </summary>
        private const string ACTIONS_REQUIRED_HEADER = "Actions required:";

        /// <summary>
        /// Reivew upgrade actions text.
        /// </summary>
        private const string REVIEW_UPGRADE_ACTIONS_CAPTION = "The system has upgraded your project. Review the Actions required list and take any steps described in the list to complete the update process.";


        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the list of required actions.
        /// </summary>
        public ObservableCollection<string> ActionsRequired { get; set; }

        /// <summary>
        /// Gets or sets the list of performed actions.
        /// </summary>
        public ObservableCollection<string> ActionsPerformed { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor for ProjectUpgradeReview view model.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public ProjectUpgradeReviewViewModel()
        {
            // Design-time constructor. Commands and the clipboard service stay null, so Done and
            // Copy cannot run on an instance built this way.
            ActionsRequired = new ObservableCollection<string>();
            ActionsPerformed = new ObservableCollection<string>();
        }

        /// <summary>
        /// Parametrized constructor
        /// </summary>
        /// <param name="diProvider">The Dependancy injection instance holding all the dependant properties</param>
        /// <param name="commandFactory">The command factory instance</param>
        /// <param name="clipboardService">The clipboard service instance</param>
        public ProjectUpgradeReviewViewModel(IDIProvider diProvider, ICommandFactory commandFactory, IClipboardService clipboardService) : base(diProvider)
        {
            mClipboardService = clipboardService;
            DoneCommand = commandFactory.CreateCommand(DoneExecute);
            CopyInformationCommand = commandFactory.CreateCommand(CopyInformationExecute);
            ActionsRequired = new ObservableCollection<string>();
            ActionsPerformed = new ObservableCollection<string>();
        }
        #endregion

        /// <summary>
        /// Gets or sets the flag indicating if the window should close or not.
        /// </summary>
        public bool CloseWindow
        {
            get
            {
                return mCloseWindow;
            }
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        /// <summary>
        /// Gets the text for Review upgrade actions. 
        /// </summary>
        public string ReviewUpgradeActionsCaption => REVIEW_UPGRADE_ACTIONS_CAPTION;
        /// <summary>
        /// Command to close the dialog.
        /// </summary>
        public ICommand DoneCommand { get; }
        /// <summary>
        /// Command to copy message box to clipboard.
        /// </summary>
        public ICommand CopyInformationCommand { get; }

        /// <summary>
        /// Bool value if Done is clicked.
        /// </summary>
        public bool Result { get; private set; }

        /// <summary>
        /// Initializes the required actions and the performed actions
        /// </summary>
        /// <param name="arguments">
        /// Array of performed actions and required actions.
        /// </param>
        public void InitializeDialog(object arguments = null)
        {
            // Arguments must be an object array. Null or any other type throws
            // ArgumentNullException, even when a value was passed.
            if (!(arguments is object[] actionsCollection))
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            // Exactly two entries are required: index 0 holds the performed actions and index 1
            // holds the required actions.
            if (actionsCollection.Length != 2)
            {
                throw new ArgumentException("Atleast two arguments must be supplied.", "parameters");
            }

            // Each entry is cast to IEnumerable<string>. A null entry makes the collection
            // constructor throw, and an entry of another type throws InvalidCastException.
            ActionsPerformed = new ObservableCollection<string>((IEnumerable<string>)actionsCollection[0]);
            ActionsRequired = new ObservableCollection<string>((IEnumerable<string>)actionsCollection[1]);

            // The collections are replaced, not refilled, so bindings only pick up the new lists
            // after these notifications.
            RaisePropertyChanged(nameof(ActionsPerformed));
            RaisePropertyChanged(nameof(ActionsRequired));
        }

        #region Event Handling
        /// <summary>
        /// Handes the done command.
        /// </summary>
        /// <param name="parameter"></param>
        protected internal void DoneExecute(object parameter)
        {
            // Result copies CloseWindow, so it becomes true only through Done.
            CloseWindow = true;
            Result = CloseWindow;
        }

        /// <summary>
        /// Handles Copy command to clipboard.
        /// </summary>
        /// <param name="parameter"></param>
        protected internal void CopyInformationExecute(object parameter)
        {
            // Example: performed ["A","B"] and required ["C"] copy as "Actions performed:", "A",
            // "B", a blank line, "Actions required:", "C". The blank line comes from the NewLine
            // prefixed to the second header.
            mClipboardService.Copy(ACTIONS_PERFORMED_HEADER + Environment.NewLine + string.Join(Environment.NewLine, ActionsPerformed.Concat(new[] { Environment.NewLine + ACTIONS_REQUIRED_HEADER }).Concat(ActionsRequired)));
        }

        #endregion
    }
}
