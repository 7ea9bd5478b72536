/*
 * Dialog view model for renaming a match state. InitializeDialog receives the current name and the
 * existing names, and pre-fills the editable name with the current one. RenameExecute checks the
 * trimmed new name against the existing names through the validation service; on success it
 * returns the name as Result and asks the window to close. Cancel closes the window without
 * setting Result, so Result stays null unless a rename succeeded.
 */
using RaltaRix.ApplicationFramework;
using RaltaRix.DynamicMembers;
using Torrovio.Applications.Design.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace Torrovio.Applications.Design.ViewModels
{
    /// <summary>
    /// View Model used for rename match state.
    /// </summary>
    [Service(typeof(RenameMatchStateViewModel))]
    public class RenameMatchStateViewModel : ModelBindableBase, IDialogResultProvider<string>, IDialogInitializer
    {
        /// <summary>
        /// Decides whether NewName is acceptable and supplies the message shown when it is not.
        /// </summary>
        private readonly IMatchStateNameValidationService mMatchStateNameValidationService;

        private bool mCloseWindow;
        private string mNewName;
        private string mCurrentName;
        /// <summary>
        /// Names the new name is checked against. Null until InitializeDialog runs, and passed to
        /// the validation service as it is.
        /// </summary>
        private IEnumerable<string> mExistingMatchStates;

        /// <summary>
        /// Initializes a new instance of the <see cref="RenameMatchStateViewModel"/> class using empty values (required for designers).
        /// </summary>
        [ExcludeFromCodeCoverage]
        public RenameMatchStateViewModel()
        {
            // Placeholder text for the designer only. No services or commands are set, so renaming
            // cannot work on this instance.
            CurrentName = "Rename MatchState";
            NewName = "MatchState";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RenameMatchStateViewModel"/> class using request values.
        /// </summary>
        /// <param name="commandFactory">The service used to create commands.</param>
        /// <param name="matchStateNameValidationService"> Service used to validate the new name of match state.</param>
        public RenameMatchStateViewModel(ICommandFactory commandFactory, IMatchStateNameValidationService matchStateNameValidationService)
        {
            mMatchStateNameValidationService = matchStateNameValidationService;
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
            RenameCommand = commandFactory.CreateCommand(RenameExecute);
        }

        /// <summary>
        /// Gets the new match state name.
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// Initializes the dialog with request values.
        /// </summary>
        public void InitializeDialog(object arguments = null)
        {
            var parameters = arguments as object[];
            // Requires an array of exactly two elements, and a null argument also fails this check
            // because as yields null.
            if (parameters is not { Length: 2 })
            {
                throw new ArgumentException($"Expected argument of {typeof(object[])} type.");
            }

            var currentName = parameters[0] as string;
            // A non-string element, or a name that is empty or only whitespace, is rejected here.
            if (string.IsNullOrWhiteSpace(currentName))
            {
                throw new ArgumentException($"Expected argument at index 0 to be of {typeof(string)} type.");
            }

            // Any string sequence passes, for example a string[] or a List<string>.
            var existingMatchStates = parameters[1] as IEnumerable<string>;
            if (existingMatchStates is null)
            {
                throw new ArgumentException($"Expected argument at index 1 to be of {typeof(IEnumerable<string>)} type.");
            }

            mExistingMatchStates = existingMatchStates;

            CurrentName = currentName;
            // NewName starts as the current name but is trimmed by its setter. With " Idle ",
            // CurrentName keeps the spaces while NewName becomes "Idle".
            NewName = currentName;
        }

        /// <summary>
        /// Gets or sets the command for renaming the match state.
        /// </summary>
        public ICommand RenameCommand { get; set; }

        /// <summary>
        /// Gets or sets the command for canceling rename process.
        /// </summary>
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// Gets or sets whether the window should be closed [requesting feature].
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
        /// Gets or sets the current match state name.
        /// </summary>
        public string CurrentName
        {
            get
            {
                return mCurrentName;
            }

            set
            {
                mCurrentName = value;
                RaisePropertyChanged(nameof(CurrentName));
            }
        }

        /// <summary>
        /// Gets or sets the new match state name.
        /// </summary>
        public string NewName
        {
            get
            {
                return mNewName;
            }

            set
            {
                // Trimming here means both the validation and the Result see the name without
                // outer spaces, and a null name stays null.
                mNewName = value?.Trim();
                RaisePropertyChanged(nameof(NewName));
            }
        }

        /// <summary>
        /// Executes the cancel operation [requesting feature].
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        protected internal void CancelExecute(object parameter)
        {
            // Result is not touched, so the caller gets null unless a rename succeeded earlier.
            CloseWindow = true;
        }

        /// <summary>
        /// Executes the rename operation [requesting feature].
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        protected internal void RenameExecute(object parameter)
        {
            // On failure the dialog stays open with the error shown on NewName.
            if (!Validate())
                return;
            Result = NewName;
            CloseWindow = true;
        }

        /// <summary>
        /// Validates the instance.
        /// </summary>
        /// <returns>A <see cref="bool"/> indicating whether the model is valid or not.</returns>
        public override bool Validate()
        {
            // Old errors are cleared first, so a name that was invalid before does not keep the
            // dialog blocked after the user corrects it.
            ClearErrors();
            if (!mMatchStateNameValidationService.Validate(NewName, mExistingMatchStates, out var message))
            {
                RaiseError(nameof(NewName), message);
                return false;
            }
            // Once the name passes, the base class has the final say.
            return base.Validate();
        }
    }
}
