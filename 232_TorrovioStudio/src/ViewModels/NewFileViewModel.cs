/*
 * Runs the dialog that names a new workspace file or folder and returns the full path as Result.
 * InitializeDialog takes a NewFileModel and sets the header texts from its TemplateId. It also
 * prefills Name with a name from the workspace path service and takes Extension from the model's
 * name. Location and TemplateId are stored there as well, because Validate and GetFileName read
 * them later. Add validates, sets Result to Location combined with the trimmed name and the
 * extension, and closes the window; Cancel only closes.
 */
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Exports;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.Shared.Models;

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace Torrovio.Studio.ViewModels
{
	public class NewFileViewModel : ModelBindableBase, IDialogResultProvider<string>, IDialogInitializer
	{
		#region Variables

		private readonly IWorkspacePathService mWorkspacePathService;
		private readonly ICapabilitiesService mCapabilitiesService;
		private readonly IWorkspaceContainerService mWorkspaceContainerService;
		private readonly IFileNamingRulesService mFileNamingRulesService;
		private readonly IFileNameValidationService mFileNameValidationService;
		private readonly IFileService mFileService;

		private bool mCloseWindow;
		private string mAddNewHeader;
		private string mNameHeader;
		private string mName;
		private string mLocation;
		private string mExtension;

		/// <summary>
		/// Invalid path characters, used to scan Location character by character.
		/// </summary>
		private readonly string mInvalidPath;
		private readonly string mInvalidFileName;

		private const string DIRECTORY_ALREADY_EXISTS = "Directory already exists";
		private const string INVALID_FILE_NAME_CHARACTERS = "Invalid file name characters";
		private const string INVALID_PATH_CHARACTERS = "Invalid path characters";

		#endregion

		#region Constructors

		[ExcludeFromCodeCoverage]
		public NewFileViewModel()
		{
			NameHeader = "Add Test";
			Name = "Test";
			Location = @"C:\Path";
		}

		public NewFileViewModel(IDIProvider serviceProvider, ICommandFactory commandFactory,
			IWorkspacePathService workspacePathService, IFileNamingRulesService fileNamingRulesService, IFileNameValidationService fileNameValidationService, IFileService fileService,
			ICapabilitiesService capabilitiesService, IWorkspaceContainerService workspaceContainerService) : base(serviceProvider)
		{
			mWorkspacePathService = workspacePathService;
			mCapabilitiesService = capabilitiesService;
			mWorkspaceContainerService = workspaceContainerService;
			mFileNamingRulesService = fileNamingRulesService;
			mFileNameValidationService = fileNameValidationService;
			mFileService = fileService;

			TextChangedCommand = commandFactory.CreateCommand(TextChangedExecute);
			AddCommand = commandFactory.CreateCommand(AddExecute);
			CancelCommand = commandFactory.CreateCommand(CancelExecute);

			mInvalidPath = new string(mFileService.GetInvalidPathChars());
			mInvalidFileName = new string(mFileService.GetInvalidFileNameChars());
		}

		#endregion
		 
		#region IDialogResultProvider implementation

		public string Result { get; set; }

		#endregion
		
		#region IDialogInitializer members

		/// <summary>
		/// Throws ArgumentException for anything that is not a NewFileModel, and for a TemplateId
		/// not listed below before any property has been set.
		/// </summary>
		public void InitializeDialog(object arguments = null)
		{
			if (arguments is not NewFileModel model)
			{
				throw new ArgumentException($"Expected argument of {typeof(NewFileModel)} type.");
			}

			switch (model.TemplateId)
			{
				case "500":
					AddNewHeader = "Add new folder";
					NameHeader = "Folder name";
					break;				
				case "1000":
					AddNewHeader = "Add new automation";
					NameHeader = "Automation name";
					break;
				case "1080":
					AddNewHeader = "Add new automation";
					NameHeader = "Automation name";
					break;
				case "1050":
					AddNewHeader = "Add new utility";
					NameHeader = "Utility name";
					break;
				case "4000":

					// For a scoped form, the header names the file type. The path is first
					// replaced by its container file's path when the container service finds one,
					// and then the capabilities service supplies the type name. GetLastWord of
					// that name is used lowercased in AddNewHeader and unchanged in NameHeader.
					if (model.Scoped)
					{
						var path = model.Path;

						var containerFile = mWorkspaceContainerService.GetContainerFileByPath(path);
						if (containerFile != null)
	                        path = containerFile.Path;

						mCapabilitiesService.GetFileTypeInfo(path, out _, out var fileType);

						var fileTypeName = fileType.GetLastWord().ToLower();
						
						AddNewHeader = $"Add new {fileTypeName} form";
						NameHeader = $"{fileType.GetLastWord()} form name";
					}
					else
					{
						AddNewHeader = "Add new form";
						NameHeader = "Form name";
					}
					
					break;
				case "4500":
					AddNewHeader = "Add new application bar";
					NameHeader = "Application bar name";
					break;
				case "5000":
					AddNewHeader = "Add new Citrix context";
					NameHeader = "Context name";
					break;
				case "3000":
				case "3100":
				case "3200":
					AddNewHeader = "Add new application";
					NameHeader = "Application name";
					break;
				default:
					throw new ArgumentException("Invalid template type: " + model.TemplateId);
			}

			// A second switch splits folders from files. "500" gets no extension and a name from
			// GetNewDirectoryPath. Every other id keeps the extension of model.Name and takes its
			// base name from the path returned by GetNewFilePath.
			switch (model.TemplateId)
			{
				case "500":
					Extension = string.Empty;
					Name = Path.GetFileNameWithoutExtension(mWorkspacePathService.GetNewDirectoryPath(model.Path, model.Name));
					break;
				default:
					// For example, model.Name "Main.xaml" gives Extension ".xaml", while Name
					// becomes the base name of whatever path the service returns.
					Extension = Path.GetExtension(model.Name);
					Name = Path.GetFileNameWithoutExtension(mWorkspacePathService.GetNewFilePath(model.Path, model.Name));
					break;
			}

			Location = model.Path;
			TemplateId = model.TemplateId;
		}

		#endregion

		#region Properties

		public bool CloseWindow
		{
			get => mCloseWindow;
			set
			{
				mCloseWindow = value;
				RaisePropertyChanged(nameof(CloseWindow));
			}
		}
		
		public string AddNewHeader
		{
			get => mAddNewHeader;
			set
			{
				mAddNewHeader = value;
				RaisePropertyChanged(nameof(AddNewHeader));
			}
		}
		
		public string NameHeader
		{
			get => mNameHeader;
			set
			{
				mNameHeader = value;
				RaisePropertyChanged(nameof(NameHeader));
			}
		}

		public string Name
		{
			get => mName;
			set
			{
				mName = value;
				RaisePropertyChanged(nameof(Name));
			}
		}

		public string Location
		{
			get => mLocation;
			set
			{
				// Location and Extension are trimmed on set, and null stays null; Name is stored
				// as typed and is trimmed only in GetFileName.
				mLocation = value?.Trim();
				RaisePropertyChanged(nameof(Location));
			}
		}

		public string Extension
		{
			get => mExtension;
			set
			{
				mExtension = value?.Trim();
				RaisePropertyChanged(nameof(Extension));
			}
		}

		/// <summary>
		/// Kept from InitializeDialog so that Validate can choose between the directory check and
		/// the file validation service.
		/// </summary>
		protected internal string TemplateId { get; set; }

		#endregion

		#region Commands

		// Text change command
		public ICommand TextChangedCommand { get;  }
		
		// Add button command
		public ICommand AddCommand { get;  }
		
		// Cancel button command
		public ICommand CancelCommand { get;  }

		protected internal void TextChangedExecute(object parameter)
		{
			RaisePropertyChanged(nameof(AddCommand));
		}

		protected internal void AddExecute(object parameter)
		{
			if (!Validate())
			{
				return;
			}

			Result = GetFileName();
			CloseWindow = true;
		}

		/// <summary>
		/// Location C:\Work, Name " Login " and extension ".xaml" give C:\Work\Login.xaml; for a
		/// folder the extension is empty, so the result is C:\Work\Login.
		/// </summary>
		protected internal virtual string GetFileName()
		{
			var fileName = Name.Trim();

			return Path.Combine(Location, fileName + mExtension);
		}

		protected internal void CancelExecute(object parameter)
		{
			CloseWindow = true;
		}

		#endregion

		#region Validation

		/// <summary>
		/// Stops at the first failing check in this order: empty name or location, invalid name
		/// characters, invalid path characters, naming rules, existing target, then the base
		/// checks.
		/// </summary>
		public override bool Validate()
		{
			// Check if name or location empty
			if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(Location))
			{
				this.RaiseError(nameof(Name), "Field is empty");

				return false;
			}

			// Check if file name contains invalid characters
			if (Name.Any(c => mInvalidFileName.Contains(c)))
			{
				this.RaiseError(nameof(Name), INVALID_FILE_NAME_CHARACTERS);

				return false;
			}

			// Check if path contains invalid characters
			if (Location.Any(c => mInvalidPath.Contains(c)))
			{
				// Unlike the other errors, this one is raised without a property name instead of
				// being attached to Name.
				this.RaiseError(INVALID_PATH_CHARACTERS);

				return false;
			}

			// Check if file name is valid
			if (!mFileNamingRulesService.IsValidName(Name))
			{
				this.RaiseError(nameof(Name), "Invalid name");

				return false;
			}

			// The full path is built once and reused, so the existence checks see the same trimmed
			// name and extension that Result will hold.
			var fileName = GetFileName();

			// Check if folder or file exists
			if (TemplateId == "500")
			{
				if (Directory.Exists(fileName))
				{
					this.RaiseError(nameof(Name), DIRECTORY_ALREADY_EXISTS);

					return false;
				}
			}
			else
			{
				// For files, the validation service both decides and supplies the message that is
				// shown on Name.
				if (!mFileNameValidationService.IsValidFileName(fileName, Location, out var errorMessage))
				{
					this.RaiseError(nameof(Name), errorMessage);

					return false;
				}
			}

			return base.Validate();
		}

		#endregion
	}
}
