/*
 * Drives a dialog that adds any existing file to a workspace folder as a deployable file.
 * InitializeDialog stores only the target directory. Browse accepts every file type and keeps the
 * extension in the proposed name. Validate normalises the name, checks it against the naming rules
 * and deployability, and rejects any name already used by an indexed file anywhere in the
 * workspace. Add returns the source path and name only after Validate passes, then sets
 * CloseWindow.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Models;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;

namespace Torrovio.Studio.ViewModels
{
    public class AddMiscellaneousFileViewModel : BaseFileExistingViewModel, IDialogResultProvider<AddExistingMiscellaneousFileModel>, IDialogInitializer
    {
        private readonly ISelectionDialogService mSelectionDialogService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly ICapabilitiesService mCapabilitiesService;
        private readonly IFileNamingRulesService mFileNamingRulesService;

        /// <summary>
        /// Raised on NewName when the capabilities service says the new path is not deployable.
        /// </summary>
        private const string UNSUPPORTED_FILE_TYPE = "File type is not supported as a deployable file.";

        #region Constructors

        /// <summary>
        /// Fills sample values so the dialog shows content with no services injected.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public AddMiscellaneousFileViewModel()
        {
            ExistingFilePath = @"C:\Path";
            NewName = "Test";
        }

        public AddMiscellaneousFileViewModel(
            ICommandFactory commandFactory,
            ISelectionDialogService selectionDialogService,
            IWorkspaceService workspaceService,
            IWorkspaceIndexService workspaceIndexService,
            ICapabilitiesService capabilitiesService,
            IFileService fileService,
            IFileNamingRulesService fileNamingRulesService) : base(commandFactory, workspaceService, capabilitiesService, fileService)
        {
            mSelectionDialogService = selectionDialogService;
            mWorkspaceIndexService = workspaceIndexService;
            mCapabilitiesService = capabilitiesService;
            mFileNamingRulesService = fileNamingRulesService;
        }

        #endregion

        #region Properties

        public AddExistingMiscellaneousFileModel Result { get; private set; }

        #endregion

        #region IDialogInitializer

        /// <summary>
        /// Needs a non-blank string path. Unlike an import with an extension list, nothing else is
        /// loaded here.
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
        }

        #endregion IDialogInitializer

        protected internal override void BrowseExecute(object parameter)
        {
            string selectedPath = mSelectionDialogService.GetFileName("Select existing file", string.Empty, "*.*");

            if (string.IsNullOrEmpty(selectedPath))
            {
                return;
            }

            ExistingFilePath = selectedPath;
            // The proposed name keeps its extension because the extension decides deployability.
            // ClearErrors removes messages left from the previous choice.
            NewName = Path.GetFileName(selectedPath);

            ClearErrors();
        }

        protected internal override void AddExecute(object parameter)
        {
            if (!Validate())
            {
                return;
            }

            // NewName here is the value Validate has just normalised.
            Result = new AddExistingMiscellaneousFileModel
            {
                ExistingFilePath = ExistingFilePath,
                NewName = NewName
            };
            base.CloseWindow = true;
        }

        public override bool Validate()
        {
            if (!base.Validate())
            {
                return false;
            }

            // Replaces NewName with the file-name part of NewFilePath, so the naming check, the
            // duplicate match, the error text and the Result all use that form.
            NewName = Path.GetFileName(NewFilePath);

            if (!mFileNamingRulesService.IsValidName(Path.GetFileNameWithoutExtension(NewName), '.'))
            {
                RaiseError(nameof(NewName), "Invalid name");

                return false;
            }

            // Deployability is judged on the full new path, not on the source file.
            if (!mCapabilitiesService.IsDeployable(NewFilePath))
            {
                RaiseError(nameof(NewName), UNSUPPORTED_FILE_TYPE);

                return false;
            }

            // File name match without case against every indexed path. "notes.txt" is blocked by
            // "C:\A\notes.txt" in any folder, not by "C:\A\mynotes.txt".
            bool exists = mWorkspaceIndexService.GetAllFiles().Any(f => string.Equals(Path.GetFileName(f.Path), NewName, StringComparison.OrdinalIgnoreCase));
            if (exists)
            {
                RaiseError(nameof(NewName), $"File named '{NewName}' already exists.");
                return false;
            }

            return true;
        }
    }
}
