using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Workspace;

namespace Torrovio.Studio.ViewModels
{
	/// <summary>
	/// Base view model for the add existing file dialogs.
	/// </summary>
	public class BaseFileExistingViewModel : ModelBindableBase
	{
		private readonly ICommandFactory mCommandFactory;
		private readonly IWorkspaceService mWorkspaceService;
		private readonly ICapabilitiesService mCapabilitiesService;
		private readonly IFileService mFileService;

		private string mExistingFilePath;
		private string mNewName;
		private bool mCloseWindow;
		private bool mGenerateNewId;
		/// <summary>
		/// The platform's invalid file name characters as one string, used for the Contains lookups
		/// in Validate.
		/// </summary>
		private readonly string mInvalidFileName = new string(Path.GetInvalidFileNameChars());
		private bool mIncludeChildFiles = true;

		private const string FILE_REQUIRED = "File name required.";
		private const string FILE_NOT_EXIST = "File does not exist.";
		private const string OWN_PROJECT_FILE = "Cannot add file from its own project.";
		private const string NEW_NAME_REQUIRED = "New name required.";
		private const string INVALID_FILE_NAME_CHARACTERS = "New name contains invalid characters.";

		public BaseFileExistingViewModel(ICommandFactory commandFactory, IWorkspaceService workspaceService, ICapabilitiesService capabilitiesService, IFileService fileService)
		{
			mCommandFactory = commandFactory;
			mWorkspaceService = workspaceService;
			mCapabilitiesService = capabilitiesService;
			mFileService = fileService;

			// set up the commands
			CancelCommand = mCommandFactory.CreateCommand(CancelExecute, null);
			// Browse and Add point at virtual handlers, so subclasses supply the behaviour while
			// the commands are built here.
			BrowseCommand = mCommandFactory.CreateCommand(BrowseExecute, null);
			AddCommand = mCommandFactory.CreateCommand(AddExecute, null);
		}

		[ExcludeFromCodeCoverage]
		protected BaseFileExistingViewModel()
		{
			ExistingFilePath = @"C:\Path";
			NewName = "Test";
		}

		/// <summary>
		/// Close the window.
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
		/// The name of the new file to be added.
		/// </summary>
		public string NewName
		{
			get { return mNewName; }
			set
			{
				mNewName = value;
				RaisePropertyChanged(nameof(NewName));
			}
		}

		/// <summary>
		/// Collapsed unless the chosen path exists and is a container file, because child files
		/// apply only to containers.
		/// </summary>
		public Visibility IncludeChildFilesVisibility 
		{ 
			get 
			{
				if (string.IsNullOrWhiteSpace(ExistingFilePath) ||
				!mFileService.FileExists(ExistingFilePath) ||
				!mCapabilitiesService.IsContainerFile(ExistingFilePath))
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		/// <summary>
		/// The path of the existing file.
		/// </summary>
		public string ExistingFilePath
		{
			get { return mExistingFilePath; }
			set
			{
				mExistingFilePath = value;
				RaisePropertyChanged(nameof(ExistingFilePath));
			}
		}

		/// <summary>
		/// The command to execute when add is clicked.
		/// </summary>
		public ICommand AddCommand { get; }

		public bool GenerateNewId
		{
			get { return mGenerateNewId; }
			set
			{
				mGenerateNewId = value;
				RaisePropertyChanged(nameof(GenerateNewId));
			}
		}

		/// <summary>
		/// The command to execute when cancel is clicked.
		/// </summary>
		public ICommand CancelCommand { get; }

		/// <summary>
		/// The command to execute when browse is clicked.
		/// </summary>
		public ICommand BrowseCommand { get; }

		/// <summary>
		/// The extension of the new file.
		/// </summary>
		protected internal string Extension { get; private set; }

		/// <summary>
		/// Set to true to include child files (responses, states, etc.) when adding an archived project to a workspace
		/// </summary>
		public bool IncludeChildFiles
		{
			get { return mIncludeChildFiles; }
			set
			{
				mIncludeChildFiles = value;
				RaisePropertyChanged(nameof(IncludeChildFiles));
			}
		}

		/// <summary>
		/// The path of the new file.
		/// </summary>
		protected internal string NewFilePath { get; private set; }

		/// <summary>
		/// Directory where the file will be added.
		/// </summary>
		protected internal string Directory { get; internal set; }

		/// <summary>
		/// Handles when the cancel click is clicked.
		/// </summary>
		/// <param name="parameter">The command parameter.</param>
		protected internal void CancelExecute(object parameter)
		{
			CloseWindow = true;
		}

		/// <summary>
		/// Handles when the browse button is clicked.
		/// </summary>
		/// <param name="parameter">The command parameter.</param>
		[ExcludeFromCodeCoverage]
		protected internal virtual void BrowseExecute(object parameter)
		{
		}

		/// <summary>
		/// Handles when the add button is clicked.
		/// </summary>
		/// <param name="parameter">The command parameter.</param>
		[ExcludeFromCodeCoverage]
		protected internal virtual void AddExecute(object parameter)
		{
		}

		/// <summary>
		/// Gets the new file path.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <returns>System.String.</returns>
		protected internal string GetNewFilePath(string fileName)
		{
			// Container files get their own folder named after the file, for example "Proj.ext"
			// goes to Directory\Proj\Proj.ext.
			if (mCapabilitiesService.IsContainerFile(Path.GetExtension(fileName)))
			{
				return Path.Combine(Directory, Path.GetFileNameWithoutExtension(fileName), fileName);
			}

			return Path.Combine(Directory, fileName);
		}

		/// <summary>
		/// Gets the extensions to include in the add new dialog.
		/// </summary>
		/// <returns>An enumerable collection of extensions.</returns>
		protected internal System.Collections.Generic.IEnumerable<string> GetContainerImportExtensions()
		{
			// Starts from every import extension and only narrows the list when the selected path
			// is a container.
			var extensions = mCapabilitiesService.GetImportExtensions().ToList();

			var containerFile = mWorkspaceService.SelectedPath;
			if (!string.IsNullOrEmpty(containerFile) && mCapabilitiesService.IsContainerFile(containerFile))
			{
				// Iterates over a copy because items are removed from the list during the loop.
				foreach (var extension in extensions.ToList())
				{
					if (!mCapabilitiesService.SupportsContainerChild(containerFile, extension))
					{
						extensions.Remove(extension);
					}
				}
			}

			return extensions;
		}

		/// <summary>
		/// Validates the parameters of the new file.
		/// </summary>
		/// <returns>True if the new file parameters are valid.</returns>
		public override bool Validate()
		{
			// Errors from a previous run are cleared first, so only the first failing check is
			// reported.
			ClearErrors();

			// Trimmed in place so the later file and directory checks and the stored result use
			// the same path.
			ExistingFilePath = ExistingFilePath?.Trim();

			if (string.IsNullOrWhiteSpace(ExistingFilePath))
			{
				RaiseError(nameof(ExistingFilePath), FILE_REQUIRED);
				return false;
			}

			if (!mFileService.FileExists(ExistingFilePath))
			{
				RaiseError(nameof(ExistingFilePath), FILE_NOT_EXIST);
				return false;
			}

			// Prefix match with case ignored on the directory names: files anywhere under the
			// workspace folder are rejected, and so are sibling folders whose names start with the
			// same text.
			if (Path.GetDirectoryName(ExistingFilePath).StartsWith(Path.GetDirectoryName(mWorkspaceService.WorkspaceFile), StringComparison.OrdinalIgnoreCase))
			{
				RaiseError(nameof(ExistingFilePath), OWN_PROJECT_FILE);
				return false;
			}

			if (string.IsNullOrWhiteSpace(NewName))
			{
				RaiseError(nameof(NewName), NEW_NAME_REQUIRED);
				return false;
			}

			// Check if file contains invalid characters.
			var lastDotIndex = NewName.LastIndexOf('.');

			var name = lastDotIndex == -1 ? NewName : NewName.Substring(0, lastDotIndex);
			var extension = lastDotIndex == -1 ? string.Empty : NewName.Substring(lastDotIndex + 1);

			if (name.Any(c => mInvalidFileName.Contains(c)) || extension.Any(c => mInvalidFileName.Contains(c)))
			{
				RaiseError(nameof(NewName), INVALID_FILE_NAME_CHARACTERS);
				return false;
			}

			// With no extension typed, the source file's extension is appended, so "Test" from
			// "C:\x\data.csv" becomes "Test.csv".
			NewFilePath = GetNewFilePath(string.IsNullOrWhiteSpace(extension) ? NewName + Path.GetExtension(ExistingFilePath) : NewName);
			// Extension includes the leading dot, for example ".csv".
			Extension = Path.GetExtension(NewFilePath);

			return base.Validate();
		}
	}
}
