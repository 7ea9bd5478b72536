/*
 * Drives a dialog that copies an existing file into a workspace folder under a new name.
 * InitializeDialog must run first: it sets the target directory and loads the allowed import
 * extensions that both Browse and Validate use. Browse fills the source path and a default name
 * taken from the source file. Add calls Validate and, only if every check passes, builds
 * AddExistingFileResult and sets CloseWindow. Validate stops at the first failure and reports it
 * through RaiseError on the field the user should change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Shared.Extensions;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Models;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;

namespace Torrovio.Studio.ViewModels
{
    public class AddExistingFileViewModel : BaseFileExistingViewModel, IDialogResultProvider<AddExistingFileResult>, IDialogInitializer
    {
        private readonly ISelectionDialogService mSelectionDialogService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly ICapabilitiesService mCapabilitiesService;
        private readonly IFileNamingRulesService mFileNamingRulesService;
        private readonly IFileNameValidationService mFileNameValidationService;

        /// <summary>
        /// Stays null until InitializeDialog runs. Both the file picker filter and the extension
        /// check in Validate read it.
        /// </summary>
        private IEnumerable<string> mContainerImportExtensions;

        private const string UNSUPPORTED_FILE_TYPE = "File type is not supported.";
        private const string FILE_ALREADY_EXISTS = "New file already exists.";
        private const string FILE_INFO_FAILED = "Failed to retrieve file information.";
        private const string ID_REQUIRED = "New ID generation required.";

        #region Constructors

        /// <summary>
        /// Fills sample values so the dialog shows content with no services injected.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public AddExistingFileViewModel()
        {
            ExistingFilePath = @"C:\Path";
            NewName = "Test";
            IncludeChildFiles = true;
        }

        public AddExistingFileViewModel(
            ICommandFactory commandFactory,
            ISelectionDialogService selectionDialogService,
            IWorkspaceService workspaceService,
            IWorkspaceIndexService workspaceIndexService,
            ICapabilitiesService capabilitiesService,
            IFileService fileService,
            IFileNamingRulesService fileNamingRulesService,
            IFileNameValidationService fileNameValidationService) : base(commandFactory, workspaceService, capabilitiesService, fileService)
        {
            mSelectionDialogService = selectionDialogService;
            mWorkspaceIndexService = workspaceIndexService;
            mCapabilitiesService = capabilitiesService;
            mFileNamingRulesService = fileNamingRulesService;
            mFileNameValidationService = fileNameValidationService;
        }

        #endregion

        #region Properties

        public AddExistingFileResult Result { get; private set; }

        #endregion

        #region IDialogInitializer

        /// <summary>
        /// The arguments must be a non-blank string path. A non-string such as a number becomes
        /// null through the as cast and throws ArgumentException, not ArgumentNullException.
        /// </summary>
        public void InitializeDialog(object arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            var path = arguments as string;
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("arguments value is invalid.");
            }

            Directory = path;
            mContainerImportExtensions = GetContainerImportExtensions();
        }

        #endregion IDialogInitializer

        protected internal override void BrowseExecute(object parameter)
        {
            string selectedPath = mSelectionDialogService.GetFileName("Select existing file", string.Empty, mContainerImportExtensions);

            // A cancelled picker leaves the previous path and name unchanged.
            if (string.IsNullOrEmpty(selectedPath))
            {
                return;
            }

            ExistingFilePath = selectedPath;
            // The default name drops the source file's extension.
            NewName = Path.GetFileNameWithoutExtension(selectedPath);

            // Raised so the view re-reads IncludeChildFilesVisibility for the newly chosen file.
            RaisePropertyChanged(nameof(IncludeChildFilesVisibility));
        }

        protected internal override void AddExecute(object parameter)
        {
            if (!Validate())
            {
                return;
            }

            // IncludeChildFiles is passed as true only when its option is visible, so a hidden
            // checkbox left checked gives false.
            Result = new AddExistingFileResult
            {
                ExistingFilePath = ExistingFilePath,
                NewName = NewName,
                GenerateNewId = GenerateNewId,
                IncludeChildFiles = IncludeChildFilesVisibility == Visibility.Visible && IncludeChildFiles
            };
            base.CloseWindow = true;
        }

        /// <summary>
        /// The checks run in this order: base rules, naming rules on the name without extension,
        /// file name validation of NewFilePath in Directory, and an allowed import extension. Then
        /// come no indexed file at the same full path (case ignored), readable file info for the
        /// source, and an Id clash that is allowed only with GenerateNewId.
        /// </summary>
        public override bool Validate()
        {
            if (!base.Validate())
            {
                return false;
            }

            if (!mFileNamingRulesService.IsValidName(Path.GetFileNameWithoutExtension(NewName)))
            {
                RaiseError(nameof(NewName), "Invalid name");

                return false;
            }
            if (!mFileNameValidationService.IsValidFileName(NewFilePath, Directory, out string error))
            {
                RaiseError(nameof(NewName), error);

                return false;
            }

            if (!mContainerImportExtensions.Contains(Extension, StringComparer.OrdinalIgnoreCase))
            {
                RaiseError(nameof(ExistingFilePath), UNSUPPORTED_FILE_TYPE);

                return false;
            }

            var containerExists = mWorkspaceIndexService.GetAllFiles().Any(f => f.Path.Equals(NewFilePath, StringComparison.OrdinalIgnoreCase));
            if (containerExists == true)
            {
                RaiseError(nameof(NewName), FILE_ALREADY_EXISTS);

                return false;
            }

            var info = mCapabilitiesService.GetFileInfo(ExistingFilePath);
            if (info == null)
            {
                RaiseError(nameof(ExistingFilePath), FILE_INFO_FAILED);
                return false;
            }

            // For example, if the source file's Id equals an indexed file's Id and GenerateNewId
            // is false, the error is raised on GenerateNewId. Checking it lets validation pass.
            var identifierExists = mWorkspaceIndexService.GetAllFiles().Any(f => f.Id.Equals(info.Id, StringComparison.OrdinalIgnoreCase));
            if (identifierExists == true && GenerateNewId == false)
            {
                RaiseError(nameof(GenerateNewId), ID_REQUIRED);

                return false;
            }

            return true;
        }
    }
}
