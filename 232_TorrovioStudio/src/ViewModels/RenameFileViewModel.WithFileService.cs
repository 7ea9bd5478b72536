using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace.Models;
using System;
using System.IO;
using System.Windows.Input;

namespace Torrovio.Studio.ViewModels
{
    /// <summary>
    /// Represents the ViewModel of the RenameFileView control.
    /// </summary>
    public class RenameFileViewModel : ModelBindableBase, IDialogResultProvider<string>, IDialogInitializer
    {
        private bool mCloseWindow;
        private string mNewName;
        private string mCurrentName;
        private string mPath;
        private string mFileId;
        private ItemType mType;
        private readonly IFileNamingRulesService mFileNamingRulesService;
        private readonly IFileNameValidationService mFileNameValidationService;
        private readonly IFileService mFileService;

        private const string DIRECTORY_ALREADY_EXISTS = "Directory already exists";
        private const string INVALID_FILE_NAME_CHARACTERS = "Invalid file name characters";

        #region Constructor

        /// <summary>
        /// Default constructor for RenameFileView view model.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public RenameFileViewModel()
        {
            // Sample values for the designer only. No services are set, so Validate and the
            // commands cannot run.
            CurrentName = "Rename Test";
            NewName = "Test123";
        }

        /// <summary>
        /// Parametrized constructor.
        /// </summary>
        /// <param name="serviceProvider">IDIProxy interface instance.</param>
        /// <param name="commandFactory">ICommandFactory interface instance.</param>
        /// <param name="fileNamingRulesService">IFileNamingRules service instance.</param>
        /// <param name="fileNameValidationService">IFileNameAvailabilityService service instance.</param>
        /// <param name="fileService">IFileService interface instance</param>
        public RenameFileViewModel(IDIProvider serviceProvider, ICommandFactory commandFactory, IFileNamingRulesService fileNamingRulesService, IFileNameValidationService fileNameValidationService, IFileService fileService) : base(serviceProvider)
        {
            mFileNamingRulesService = fileNamingRulesService;
            mFileNameValidationService = fileNameValidationService;
            mFileService = fileService;

            TextChangedCommand = commandFactory.CreateCommand(TextChangedExecute);
            RenameCommand = commandFactory.CreateCommand(RenameExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
        }
        #endregion

        /// <summary>
        /// Gets or sets the result of the renaming process, the full path with the new name.
        /// </summary>
        public string Result { get; set; }

        #region IDialogInitializer Implementation

        /// <summary>
        /// Initializes the dialog with parameters
        /// </summary>
        /// <param name="arguments">Dialog parameters, an array containing the full path, the type of the item and the fileId.</param>
        public void InitializeDialog(object arguments = null)
        {
            // Exactly three entries are expected: the full path of the item, its ItemType, and its
            // file id.
            if (!(arguments is object[] args) || args.Length != 3)
            {
                throw new ArgumentException($"Expected argument of {typeof(object[])} type.");
            }

            // A non-string entry becomes null here and is rejected together with the empty path.
            string path = args[0] as string;
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException($"Expected argument at index 0 to be of {typeof(string)} type.");
            }

            // The type is parsed from ToString, so an ItemType value, its name, or a numeric
            // string are all accepted.
            if (!Enum.TryParse(args[1]?.ToString(), out ItemType itemType))
            {
                throw new ArgumentException($"Expected argument at index 1 to be of {typeof(ItemType)} type.");
            }

            // The file id is not checked. It is null when absent or not a string, and it is passed
            // unchanged to IsValidFileName.
            string fileId = args[2] as string;
            mPath = path;
            mType = itemType;
            mFileId = fileId;
            // Example: "C:\proj\Main.cs" gives the label "Rename Main" and the edit text "Main".
            // GetNewPath adds the extension back.
            var currentName = Path.GetFileNameWithoutExtension(path);
            CurrentName = $"Rename {currentName}";
            NewName = currentName;
        }
        #endregion

        #region Bindable Properties

        /// <summary>
        /// Event handler to handle the text changed event.
        /// </summary>
        public ICommand TextChangedCommand { get; }

        /// <summary>
        /// Gets the value of the rename command property. <see cref="ICommand" />
        /// </summary>
        public ICommand RenameCommand { get; }

        /// <summary>
        /// Gets the value of the cancel command property. <see cref="ICommand" />
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Set modal window to close on next Dispatching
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
                // The label is trimmed. NewName is stored as typed and only trimmed when the new
                // path is built.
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
            // On failure Validate has already raised an error on NewName. The dialog stays open
            // and Result is left unchanged.
            if (!Validate())
            {
                return;
            }
            Result = GetNewPath();
            CloseWindow = true;
        }

        /// <summary>
        /// Builds the full path in the original folder from the trimmed NewName. Directory kinds
        /// take the name as is, and file kinds keep the original extension. Any other ItemType
        /// throws.
        /// </summary>
        protected internal string GetNewPath()
        {
            string newPath = NewName.Trim();

            switch (mType)
            {
                case ItemType.DirectoryContainerHost:
                case ItemType.Directory:
                    // Example: mPath "C:\proj\Lib" with NewName "Core" gives "C:\proj\Core".
                    // DirectoryContainerHost gets no extension here, although Validate checks it
                    // as a file.
                    newPath = Path.Combine(Path.GetDirectoryName(mPath), newPath);
                    break;
                case ItemType.File:
                case ItemType.FileContainer:
                    var extension = Path.GetExtension(mPath);
                    // Example: mPath "C:\proj\Main.cs" with NewName " Tool " gives
                    // "C:\proj\Tool.cs".
                    newPath = Path.Combine(Path.GetDirectoryName(mPath), $"{newPath}{extension}");
                    break;
                default:
                    throw new ArgumentException($"Unexpected item type: {mType}");
            }

            return newPath;
        }

        /// <summary>
        /// Handles the event of the Cancel Command.
        /// </summary>
        /// <param name="parameter">Object parameter.</param>
        protected internal void CancelExecute(object parameter)
        {
            // Cancel closes without touching Result, so it stays null unless a rename succeeded
            // earlier.
            CloseWindow = true;
        }
        #endregion

        /// <summary>
        /// Validates that it is possible to create the item with
        /// the provided name.
        /// </summary>
        /// <returns>True if the name can be used, false otherwise.</returns>
        public override bool Validate()
        {
            // The checks run in order: empty, invalid characters, naming rules, then the type
            // check. Only the first failure raises an error. Whitespace-only counts as empty.
            if (string.IsNullOrWhiteSpace(NewName))
            {
                this.RaiseError(nameof(NewName), "Field is empty");
                return false;
            }

            // The untrimmed text is checked, so leading or trailing characters are judged as
            // typed.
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

            switch (mType)
            {
                case ItemType.Directory:
                    // Directories are checked against the current path without the file id.
                    if (!mFileNameValidationService.IsValidDirectoryName(NewName.Trim(), mPath, out var directoryNameError))
                    {
                        this.RaiseError(nameof(NewName), directoryNameError);
                        return false;
                    }
                    break;
                case ItemType.DirectoryContainerHost:
                case ItemType.File:
                case ItemType.FileContainer:
                    // File kinds, including DirectoryContainerHost, are checked with the file id,
                    // which may be null.
                    if (!mFileNameValidationService.IsValidFileName(NewName.Trim(), mPath, mFileId, out var fileNameError))
                    {
                        this.RaiseError(nameof(NewName), fileNameError);
                        return false;
                    }
                    break;
                default:
                    throw new ArgumentException($"Unexpected item type: {mType}");
            }

            // The base validation runs only after every name check has passed.
            return base.Validate();
        }
    }
}
