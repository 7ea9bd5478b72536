using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Input;

using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;

namespace Torrovio.Studio.ViewModels {
    /// <summary>
    /// View model of Rename the workspace view
    /// </summary>
    public class RenameWorkspaceViewModel: ModelBindableBase, IDialogResultProvider<string>, IDialogInitializer {
        /// <summary>The dialog close window.</summary>
        private bool mCloseWindow;

        private string mNewName;

        private string mCurrentName;

        /// <summary>
        /// File naming rules service.
        /// </summary>
        private readonly IFileNamingRulesService mFileNamingRulesService;

        /// <summary>
        /// Errors for invalid file name characters.
        /// </summary>
        private const string INVALID_FILE_NAME_CHARACTERS = "Invalid file name characters";

        /// <summary>
        /// Parameterless constructor fills sample names only and leaves the service and commands
        /// null.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public RenameWorkspaceViewModel() {
            CurrentName = "Rename Test";
            NewName = "Test123";
        }

        /// <summary>
        /// Unlike the other dialogs, RenameCommand has no can-execute check; validation happens
        /// inside RenameExecute.
        /// </summary>
        public RenameWorkspaceViewModel(IDIProvider serviceProvider, ICommandFactory commandFactory, IFileNamingRulesService fileNamingRulesService) : base(serviceProvider) {
            mFileNamingRulesService = fileNamingRulesService;

            TextChangedCommand = commandFactory.CreateCommand(TextChangedExecute);
            RenameCommand = commandFactory.CreateCommand(RenameExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
        }

        #region IDialogResultProvider Implementation

        /// <summary>Gets or sets the value that is returned from the dialog form.</summary>
        /// <value>The value that is returned from the dialog form.</value>
        public string Result { get; set; }
        #endregion IDialogResultProvider Implementation

        #region IDialogInitializer Implementation


        public void InitializeDialog(object arguments = null) {
            object[] argumentArray;
            // Exactly one element is expected: the current project file path.
            if ((argumentArray = arguments as object[]) == null || argumentArray.Length != 1) {
                throw new ArgumentException($"Expected argument of {typeof(object[])} type.");
            }
            var oldWorkspaceFile = argumentArray[0] as string;
            if (string.IsNullOrEmpty(oldWorkspaceFile)) {
                throw new ArgumentException($"Expected argument at index 0 to be of {typeof(string)} type.");
            }
            // Both the header and the initial new name use the file name without extension, for
            // example "C:\Work\Demo.proj" gives "Rename project: Demo" and "Demo".
            string projectName = Path.GetFileNameWithoutExtension(oldWorkspaceFile);
            CurrentName = "Rename project: " + projectName;
            NewName  = projectName;
        }

        #endregion IDialogInitializer Implementation

        #region Commands

        /// <summary>Gets the text changed command.</summary>
        /// <value>The text changed command.</value>
        public ICommand TextChangedCommand { get; }

        /// <summary>Gets the rename command.</summary>
        /// <value>The rename command.</value>
        public ICommand RenameCommand { get; }

        /// <summary>Gets the cancel command.</summary>
        /// <value>The cancel command.</value>
        public ICommand CancelCommand { get; }

        #endregion Commands

        #region Properties

        /// <summary>
        /// Gets/sets close window.
        /// </summary>
        public bool CloseWindow {
            get => mCloseWindow;
            set {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public string CurrentName {
            get => mCurrentName;
            set {
                // The header is trimmed and null stays null.
                mCurrentName = value?.Trim();
                RaisePropertyChanged(nameof(CurrentName));
            }
        }

        public string NewName {
            get => mNewName;
            set {
                mNewName = value;
                RaisePropertyChanged(nameof(NewName));
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Text changed event
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected internal void TextChangedExecute(object parameter) {
            RaisePropertyChanged(nameof(RenameCommand));
        }

        /// <summary>
        /// Rename execute
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected internal void RenameExecute(object parameter) {
            if (!Validate()) { return; }
            // The result is trimmed, so surrounding spaces are never part of the new name.
            Result = NewName.Trim();
            CloseWindow = true;
        }

        /// <summary>
        /// Cancel execute
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected internal void CancelExecute(object parameter) {
            CloseWindow = true;
        }


        /// <summary>
        /// Validates the model.
        /// </summary>
        /// <returns><c>true</c> if the model is valid; otherwise, <c>false</c>.</returns>
        public override bool Validate() {
            
            // Checks stop at the first failure, so Name shows one error at a time; the base
            // validation runs last.
            if (string.IsNullOrWhiteSpace(NewName)) {
                this.RaiseError(nameof(NewName), "Field is empty");
                return false;
            }
            if (NewName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
                this.RaiseError(nameof(NewName), INVALID_FILE_NAME_CHARACTERS);
                return false;
            }
            if (!mFileNamingRulesService.IsValidName(NewName)) {
                this.RaiseError(nameof(NewName), "Invalid name");
                return false;
            }
            return base.Validate();
        }
        #endregion Methods
    }
}
