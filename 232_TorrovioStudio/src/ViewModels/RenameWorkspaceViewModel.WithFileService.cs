using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.IO;
using System.Windows.Input;

namespace Torrovio.Studio.ViewModels
{
    /// <summary>
    /// Represents the ViewModel of the RenameWorkspaceView control.
    /// </summary>
    public class RenameWorkspaceViewModel : ModelBindableBase, IDialogResultProvider<string>, IDialogInitializer
    {
        /// <summary>
        /// Flag to indicate if the Rename Window should be closed or not.
        /// </summary>
        private bool mCloseWindow;

        /// <summary>
        /// Space for holding the new name of the workspace item.
        /// </summary>
        private string mNewName;

        /// <summary>
        /// Space for holding the current name of the workspace item.
        /// </summary>
        private string mCurrentName;

        /// <summary>
        /// Reference to the IFileNamingRulesService instance.
        /// </summary>
        private readonly IFileNamingRulesService mFileNamingRulesService;

        /// <summary>
        /// Reference to the IFileService instance.
        /// </summary>
        private readonly IFileService mFileService;

        #region Error Message Constants

        /// <summary>
        /// Invalid file name characters text.        
        /// </summary>
        private const string INVALID_FILE_NAME_CHARACTERS = "Invalid file name characters";
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor for RenameWorkspaceViewModel view model.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public RenameWorkspaceViewModel()
        {
            // Sample values for the designer only. No services are set, so Validate and the
            // commands cannot run.
            CurrentName = "Rename Test";
            NewName = "Test123";
        }

        /// <summary>
        /// Parametrized constructor.
        /// </summary>
        /// <param name="serviceProvider">IDIProvider interface instance.</param>
        /// <param name="commandFactory">ICommandFactory interface instance.</param>
        /// <param name="fileNamingRulesService">IFileNamingRulesService instance.</param>
        /// <param name="fileService">IFileService instance.</param>
        public RenameWorkspaceViewModel(IDIProvider serviceProvider, ICommandFactory commandFactory, IFileNamingRulesService fileNamingRulesService, IFileService fileService) : base(serviceProvider)
        {
            mFileNamingRulesService = fileNamingRulesService;
            mFileService = fileService;
            TextChangedCommand = commandFactory.CreateCommand(TextChangedExecute);
            RenameCommand = commandFactory.CreateCommand(RenameExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
        }
        #endregion

        /// <summary>
        /// Gets or sets the result of the renaming process, the new workspace name.
        /// </summary>
        public string Result { get; set; }

        #region IDialogInitializer Implementation

        /// <summary>
        /// Initializes the dialog with parameters
        /// </summary>
        /// <param name="arguments">The new workspace name</param>
        public void InitializeDialog(object arguments = null)
        {
            // Exactly one entry is expected. It is treated as a path, and only its file name
            // without extension is shown.
            if (!(arguments is object[] args) || args.Length != 1)
            {
                throw new ArgumentException($"Expected argument of {typeof(object[])} type.");
            }

            // A non-string entry becomes null here and is rejected together with the empty path.
            string path = args[0] as string;
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException($"Expected argument at index 0 to be of {typeof(string)} type.");
            }

            // Example: "C:\work\Cell.proj" gives the label "Rename project: Cell" and the edit
            // text "Cell".
            var currentName = Path.GetFileNameWithoutExtension(path);
            CurrentName = $"Rename project: {currentName}";
            NewName = currentName;
        }
        #endregion

        #region Bindable Properties

        /// <summary>
        /// Gets the value of the TextChanged command
        /// </summary>
        public ICommand TextChangedCommand { get; }

        /// <summary>
        /// Gets the value of the rename command property.
        /// </summary>
        public ICommand RenameCommand { get; }

        /// <summary>
        /// Gets the value of the cancel command property.
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Gets or sets the flag to close the window or not.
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
        /// Gets or sets the current name label text.
        /// </summary>
        public string CurrentName
        {
            get
            {
                return mCurrentName;
            }
            set
            {
                // The label is trimmed. NewName is stored as typed and only trimmed when Result is
                // set.
                mCurrentName = value?.Trim();
                RaisePropertyChanged(nameof(CurrentName));
            }
        }

        /// <summary>
        /// Gets or sets the new name text property.
        /// </summary>
        public string NewName
        {
            get
            {
                return mNewName;
            }
            set
            {
                mNewName = value;
                RaisePropertyChanged(nameof(NewName));
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Executes the changed event of the textbox control when the text is chnaged.
        /// </summary>
        /// <param name="parameter"></param>
        protected internal void TextChangedExecute(object parameter)
        {
            // Raising a change for RenameCommand makes bindings re-read the command after every
            // edit.
            RaisePropertyChanged(nameof(RenameCommand));
        }

        /// <summary>
        /// Handles the event of the Rename Command.
        /// </summary>
        /// <param name="parameter">Object parameter.</param>
        protected internal void RenameExecute(object parameter)
        {
            // On failure the error is already raised on NewName. The dialog stays open and Result
            // is unchanged.
            if (!Validate())
            {
                return;
            }
            // Result is a bare name, not a path, and no extension is added. For example, " Cell2 "
            // gives "Cell2".
            Result = NewName.Trim();
            CloseWindow = true;
        }

        /// <summary>
        /// Handles the event of the Cancel Command.
        /// </summary>
        /// <param name="parameter">Object parameter.</param>
        protected internal void CancelExecute(object parameter)
        {
            // Cancel closes without touching Result.
            CloseWindow = true;
        }
        #endregion

        /// <summary>
        /// Validates the view model before performing a rename.
        /// </summary>
        /// <returns>True if the new name is valid, false otherwise.</returns>
        public override bool Validate()
        {
            // Only name-level checks run here, in order: empty, invalid characters, naming rules.
            // Only the first failure raises an error. Whitespace-only counts as empty.
            if (string.IsNullOrWhiteSpace(NewName))
            {
                this.RaiseError(nameof(NewName), "Field is empty");
                return false;
            }

            // The untrimmed text is checked, so characters are judged as typed.
            int pos = NewName.IndexOfAny(mFileService.GetInvalidFileNameChars());
            if (pos >= 0)
            {
                this.RaiseError(nameof(NewName), INVALID_FILE_NAME_CHARACTERS);
                return false;
            }

            if (!mFileNamingRulesService.IsValidName(NewName))
            {
                this.RaiseError(nameof(NewName), "Invalid name");
                return false;
            }

            // The base validation runs only after every name check has passed.
            return base.Validate();
        }
    }
}
