/*
 * Runs a dialog in which the user picks a template and names a new item, and returns the choice as
 * a NewFileModel. InitializeDialog must run first, with an array holding the target directory and
 * the templates. It sorts the templates by name, shows them as a view and selects the first, which
 * also fills in the name. Add stays enabled only while a template is selected. Running Add
 * validates the name, then sets Result and closes the window; Cancel closes without setting
 * Result.
 */
using System.Windows.Data;
using Torrovio.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.Shared.Extensions;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace Torrovio.Studio.ViewModels;

public class NewCustomFileViewModel : ModelBindableBase, IDialogResultProvider<NewFileModel>, IDialogInitializer
{
	#region Variables

	private readonly IFileNamingRulesService mFileNamingRulesService;
	private readonly IFileService mFileService;
	private readonly IDirectoryService mDirectoryService;

	private string mDirectory;
	private CollectionViewSource mTemplates;
	private TemplateModel mSelectedTemplate;
	private bool mCloseWindow;
	private string mNameHeader;
	private string mName;

	/// <summary>
	/// Holds the invalid file-name characters as one string, so Validate can test each character of
	/// Name with Contains.
	/// </summary>
	private readonly string mInvalidFileName;

	private const string INVALID_FILE_NAME_CHARACTERS = "Invalid file name characters";
	private const string FILE_ALREADY_EXISTS = "File already exists";

	#endregion
	
	#region Constructors

	[ExcludeFromCodeCoverage]
	public NewCustomFileViewModel()
	{
		NameHeader = "Add Test";
		Name = "Test";
	}

	public NewCustomFileViewModel(IDIProvider serviceProvider, ICommandFactory commandFactory,
        IFileNamingRulesService fileNamingRulesService, IFileService fileService, IDirectoryService directoryService) : base(serviceProvider)
    {
        mFileNamingRulesService = fileNamingRulesService;
        mFileService = fileService;
        mDirectoryService = directoryService;
        mInvalidFileName = new string(mFileService.GetInvalidFileNameChars());

        TextChangedCommand = commandFactory.CreateCommand(TextChangedExecute);
        AddCommand = commandFactory.CreateCommand(AddExecute, AddCanExecute);
        CancelCommand = commandFactory.CreateCommand(CancelExecute);
    }

	#endregion

	#region IDialogResultProvider members

	public NewFileModel Result { get; set; }

	#endregion
	
	#region IDialogInitializer members

	/// <summary>
	/// Expects object[] { directory, templates } with exactly two elements; any other shape throws
	/// ArgumentException before any field is assigned.
	/// </summary>
	public void InitializeDialog(object arguments = null)
	{
		if (arguments is not object[] args || args.Length != 2)
		{
			throw new ArgumentException($"Expected argument of {typeof(object[])} type.");
		}
		if (args[0] is not string directory)
		{
			throw new ArgumentException($"Expected argument of {typeof(string)} type.");
		}
		if (args[1] is not IEnumerable<TemplateModel> templates)
		{
			throw new ArgumentException($"Expected argument of {typeof(IEnumerable<TemplateModel>)} type.");
		}

		// The ordering is lazy, and First below throws InvalidOperationException when templates is
		// empty, after the view has already been published.
		var templatesSorted = templates.OrderBy(t => t.Name);
		mDirectory = directory;
		mTemplates = new CollectionViewSource { Source = templatesSorted };
		RaisePropertyChanged(nameof(Templates));
		// Assigning through the property runs its setter, so a first template named "Report" gives
		// NameHeader "Add Report" and Name "Report".
		SelectedTemplate = templatesSorted.First();		
	}

	#endregion

	#region Properties

	/// <summary>
	/// Text change command
	/// </summary>
	public ICommand TextChangedCommand { get; }

	/// <summary>
	/// Add button command
	/// </summary>
	public ICommand AddCommand { get; }

	/// <summary>
	/// Cancel button command
	/// </summary>
	public ICommand CancelCommand { get; }

	/// <summary>
	/// Templates collection view
	/// </summary>
	public ICollectionView Templates => mTemplates?.View;

	/// <summary>
	/// Selected template
	/// </summary>
	public TemplateModel SelectedTemplate
	{
		get => mSelectedTemplate;
		set
		{
			// Every change of selection overwrites whatever the user typed in Name; a null
			// selection blanks both Name and NameHeader.
			mSelectedTemplate = value;
			RaisePropertyChanged(nameof(SelectedTemplate));

			// Update name header and name
			NameHeader = value != null ? $"Add {value.Name}" : string.Empty;
			Name = value != null ? value.Name : string.Empty;
		}
	}

	/// <summary>
	/// Set true to close dialog window
	/// </summary>
	public bool CloseWindow
	{
		get => mCloseWindow;
		set
		{
			mCloseWindow = value;
			RaisePropertyChanged(nameof(CloseWindow));
		}
	}

	/// <summary>
	/// Name header
	/// </summary>
	public string NameHeader
	{
		get => mNameHeader;
		set
		{
			mNameHeader = value;
			RaisePropertyChanged(nameof(NameHeader));
		}
	}

	/// <summary>
	/// Name
	/// </summary>
	public string Name
	{
		get => mName;
		set
		{
			mName = value;
			RaisePropertyChanged(nameof(Name));
		}
	}

	#endregion

	#region Methods

	protected internal void TextChangedExecute(object parameter)
	{
		// Raises a change notification for AddCommand on each text edit, so bindings re-read the
		// command.
		RaisePropertyChanged(nameof(AddCommand));		
	}

	protected internal bool AddCanExecute(object parameter)
    {
        // This is the only gate on Add; the name rules are checked in Validate when Add runs.
        return SelectedTemplate != null;
    }

	protected internal void AddExecute(object parameter)
	{
		if (!Validate())
		{
			return;
		}

		// Name is trimmed here, as in the existence check, while Path is taken from the template
		// rather than the dialog's directory.
		Result = new NewFileModel
			{
				TemplateId = SelectedTemplate.Id,
				Name = Name.Trim(),
				Path = SelectedTemplate.Path
			};

		CloseWindow = true;
	}

	protected internal void CancelExecute(object parameter)
	{
		CloseWindow = true;
	}

	/// <summary>
	/// Stops at the first failing check, raising one error on Name, in this order: empty, invalid
	/// characters, naming rules, existing target, then the base checks; only the existence check
	/// trims the name.
	/// </summary>
	public override bool Validate()
	{
		// Check if name is empty
		if (string.IsNullOrWhiteSpace(Name))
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

		// Check if file name is valid
		if (!mFileNamingRulesService.IsValidName(Name))
		{
			this.RaiseError(nameof(Name), "Invalid name");

			return false;
		}
		
		// Check if main item file/folder exists
        if (SelectedTemplate.MainItem.CreateFolder)
        {
	        // When the template's main item creates a folder, the target is a folder with the
	        // trimmed name inside the directory.
	        var folderPath = Path.Combine(mDirectory, Name.Trim());
	        if (mDirectoryService.DirectoryExists(folderPath))
	        {
		        this.RaiseError(nameof(Name), FILE_ALREADY_EXISTS);
				return false;
	        }
        }
        else
        {
	        // Otherwise the file takes the extension of the main item's target name: directory
	        // C:\Work, name " Login " and target "Main.xaml" give C:\Work\Login.xaml.
	        var filePath = Path.Combine(mDirectory, Name.Trim() + Path.GetExtension(SelectedTemplate.MainItem.TargetName));
	        if (mFileService.FileExists(filePath))
	        {
		        this.RaiseError(nameof(Name), FILE_ALREADY_EXISTS);
				return false;
	        }
        }

		return base.Validate();
	}

	#endregion
}
