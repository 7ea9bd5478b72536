/*
 * Backs the dialog that adds an existing file into a workspace folder. InitializeDialog stores the
 * target folder in Directory, BrowseExecute fills the source path and a default name, and
 * AddExecute publishes Result only when Validate passes. Validate layers base-class checks, which
 * also compute NewFilePath, before the name-rule, deployability and duplicate-name checks here.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Models;
using Torrovio.Studio.Workspace;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace Torrovio.Studio.ViewModels
{
	public class AddMiscellaneousFileViewModel : BaseFileExistingViewModel, IDialogResultProvider<AddExistingMiscellaneousFileModel>, IDialogInitializer
	{
		private readonly ISelectionDialogService mSelectionDialogService;
		private readonly IWorkspaceIndexService mWorkspaceIndexService;
		private readonly ICapabilitiesService mCapabilitiesService;
		private readonly IFileNamingRulesService mFileNamingRulesService;
		private const string UNSUPPORTED_FILE_TYPE = "File type is not supported as a deployable file.";

		 /// <inheritdoc />
		[ExcludeFromCodeCoverage]
		public AddMiscellaneousFileViewModel()
		{
			ExistingFilePath = @"C:\Path";
			NewName = "Test";
		}

		/// <inheritdoc />
		public AddMiscellaneousFileViewModel(ICommandFactory commandFactory, ISelectionDialogService selectionDialogService, IWorkspaceService workspaceService, IWorkspaceIndexService workspaceIndexService, ICapabilitiesService capabilitiesService, Torrovio.Shared.IFileService fileService, IFileNamingRulesService fileNamingRulesService)
			: base( commandFactory, workspaceService, capabilitiesService, fileService)
		{
			mSelectionDialogService = selectionDialogService;
			mWorkspaceIndexService = workspaceIndexService;
			mCapabilitiesService = capabilitiesService;
			mFileNamingRulesService = fileNamingRulesService;
		}

		/// <inheritdoc />
		public AddExistingMiscellaneousFileModel Result { get; private set; }

		public void InitializeDialog(object arguments)
		{
			if (arguments == null)
			{
				throw new ArgumentNullException(nameof(arguments));
			}

			// A non-string argument becomes null through the cast and is rejected by the next
			// check, not by the null check above.
			var folder = arguments as string;
			if (string.IsNullOrWhiteSpace(folder))
			{
				throw new ArgumentException("arguments value is invalid.");
			}

			// Must be set before Validate, because the base class combines Directory into
			// NewFilePath.
			Directory = folder;
		}

		protected internal override void BrowseExecute(object parameter)
		{
			var file = mSelectionDialogService.GetFileName("Select existing file", string.Empty, "*.*");
			if (string.IsNullOrEmpty(file))
			{
				return;
			}

			ExistingFilePath = file;
			// The default name is the chosen file's name, so "C:\a\log.txt" gives "log.txt";
			// clearing errors drops messages left from the earlier path.
			NewName = Path.GetFileName(file);
			ClearErrors();
		}

		protected internal override void AddExecute(object parameter)
		{
			if (!Validate())
			{
				return;
			}

			// Result is only assigned here, so it stays null when the dialog is cancelled or
			// validation fails.
			Result = new AddExistingMiscellaneousFileModel { ExistingFilePath = ExistingFilePath, NewName = NewName };
			CloseWindow = true;
		}

		public override bool Validate()
		{
			// Runs first because it sets NewFilePath, which the steps below read.
			if (!base.Validate())
			{
				return false;
			}

			// the new path might contain directories, so strip the directories and just use the file name
			NewName = Path.GetFileName(NewFilePath);

			// Only the part before the last extension is checked, so for "log.txt" the rules see
			// "log".
			var isNameValid = mFileNamingRulesService.IsValidName(Path.GetFileNameWithoutExtension(NewName), new char[] { '.' });
			if (!isNameValid)
			{
				RaiseError(nameof(NewName), "Invalid name");
				return false;
			}

			// Deployability is judged on the full computed path, including any extension the base
			// class appended.
			var isSupportedType = mCapabilitiesService.IsDeployable(NewFilePath);
			if (!isSupportedType)
			{
				RaiseError(nameof(NewName), UNSUPPORTED_FILE_TYPE);
				return false;
			}

			// File name match with case ignored: "log.txt" matches an existing "LOG.TXT" but not
			// "mylog.txt".
			var containsFile = mWorkspaceIndexService.GetAllFiles(true)
				.Any(f => string.Equals(Path.GetFileName(f), NewName, StringComparison.OrdinalIgnoreCase));
			if(containsFile)
			{
				RaiseError(nameof(NewName), $"File named '{NewName}' already exists.");
				return false;
			}

			return true;
		}
	}
}
