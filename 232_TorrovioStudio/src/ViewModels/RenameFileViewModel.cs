using System;
using System.IO;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.ViewModels
{
  /// <summary> Represents a view model of the Rename File dialog. </summary>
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
    private const string DIRECTORY_ALREADY_EXISTS = "Directory already exists";
    private const string INVALID_FILE_NAME_CHARACTERS = "Invalid file name characters";

    /// <summary>Initializes a new instance of the <see cref="RenameFileViewModel"/> class.</summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public RenameFileViewModel()
      : base()
    {
      this.CurrentName = "Rename Test";
      this.NewName = "Test123";
    }

    /// <summary>Initializes a new instance of the <see cref="RenameFileViewModel"/> class.</summary>
    /// <param name="serviceProvider">Service provider.</param>
    /// <param name="commandFactory">Command factory.</param>
    /// <param name="fileNamingRulesService">File naming rules service.</param>
    /// <param name="fileNameValidationService">File name validation service.</param>
    /// <exception cref="ArgumentNullException"><paramref name="serviceProvider"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="fileNamingRulesService"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="fileNameValidationService"/> is <see langword="null"/>.</exception>
    public RenameFileViewModel(IDIProvider serviceProvider, ICommandFactory commandFactory, IFileNamingRulesService fileNamingRulesService, IFileNameValidationService fileNameValidationService)
      : base(serviceProvider)
    {
      mFileNamingRulesService = fileNamingRulesService;
      mFileNameValidationService = fileNameValidationService;

      TextChangedCommand = commandFactory.CreateCommand(TextChangedExecute);
      RenameCommand = commandFactory.CreateCommand(RenameExecute);
      CancelCommand = commandFactory.CreateCommand(CancelExecute);
    }

    /// <summary>Gets or sets the dialog result.</summary>
    public string Result { get; set; }

    /// <summary>Initializes the dialog.</summary>
    /// <param name="arguments">Dialog initialization arguments.</param>
    /// <exception cref="ArgumentException"><paramref name="arguments"/>[0] is not of <see cref="string"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="arguments"/>[1] is not of <see cref="ItemType"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="arguments"/>[2] is not of <see cref="string"/>.</exception>
    public void InitializeDialog(object arguments = null)
    {
      // Exactly three arguments are required in order: the item path, its item type (an ItemType
      // value or its name as text) and the file ID.
      if (!(arguments is object[] args) || (args.Length != 3))
      {
        throw new ArgumentException(string.Format("Expected argument of {0} type.", typeof(object[])));
      }

      var file = args[0] as string;
      if (string.IsNullOrEmpty(file))
      {
        throw new ArgumentException(string.Format("Expected argument at index 0 to be of {0} type.", typeof(string)));
      }

      // The type is parsed from its string form, so both an ItemType value and its name are
      // accepted; null fails and throws.
      if (!Enum.TryParse(args[1]?.ToString(), out ItemType type))
      {
        throw new ArgumentException(string.Format("Expected argument at index 1 to be of {0} type.", typeof(ItemType)));
      }

      // The file ID is not checked and may be null; it is passed as is to file name validation.
      var fileId = args[2] as string;

      mPath = file;
      mType = type;
      mFileId = fileId;

      // The extension is dropped from the shown name and added back in GetNewPath, so the user
      // edits only the base name. For "C:\p\Main.xaml" NewName starts as "Main".
      var fileName = Path.GetFileNameWithoutExtension(file);
      CurrentName = "Rename " + fileName;
      NewName = fileName;
    }

    /// <summary>Gets the text changed command.</summary>
    /// <value>A command to execute the text changed.</value>
    public ICommand TextChangedCommand { get; }

    /// <summary>Gets the rename command.</summary>
    /// <value>A command to execute the rename.</value>
    public ICommand RenameCommand { get; }

    /// <summary>Gets the cancel command.</summary>
    /// <value>A command to cancel the rename.</value>
    public ICommand CancelCommand { get; }

    /// <summary>Gets or sets a value indicating whether to close the window.</summary>
    /// <value>A value indicating whether to close the window.</value>
    public bool CloseWindow
    {
      get => mCloseWindow;
      set
      {
        mCloseWindow = value;
        this.RaisePropertyChanged(nameof(CloseWindow));
      }
    }

    /// <summary>Gets or sets the current name.</summary>
    /// <value>The current name.</value>
    public string CurrentName
    {
      get => mCurrentName;
      set
      {
        // CurrentName is trimmed, but NewName is kept as typed; trimming of NewName happens only
        // when the new path is built.
        mCurrentName = value?.Trim();
        this.RaisePropertyChanged(nameof(CurrentName));
      }
    }

    /// <summary>Gets or sets the new name.</summary>
    /// <value>The new name.</value>
    public string NewName
    {
      get => mNewName;
      set
      {
        mNewName = value;
        this.RaisePropertyChanged(nameof(NewName));
      }
    }

    /// <summary>Executes the text changed command.</summary>
    /// <remarks>Notifies that the rename command can execute change.</remarks>
    /// <param name="parameter">Command parameter.</param>
    protected internal void TextChangedExecute(object parameter)
    {
      // Raising a change for RenameCommand makes bound controls query the command again after each
      // edit.
      this.RaisePropertyChanged(nameof(RenameCommand));
    }

    /// <summary>Executes the rename command.</summary>
    /// <param name="parameter">Command parameter.</param>
    protected internal void RenameExecute(object parameter)
    {
      // On failure the error is raised on NewName and the dialog stays open with Result unchanged.
      if (!Validate())
      {
        return;
      }

      // Result must be set before CloseWindow, because closing the window may read the result at
      // once.
      Result = GetNewPath();
      CloseWindow = true;
    }

    /// <summary>Gets the new path.</summary>
    /// <returns>The new path.</returns>
    /// <exception cref="ArgumentException">Unexpected item type: <see cref="mType"/>.</exception>
    protected internal string GetNewPath()
    {
      // Directories get no extension; files keep the original one. "C:\p\Main.xaml" renamed to "
      // Start " gives "C:\p\Start.xaml".
      var item = NewName.Trim();
      switch (mType)
      {
        case ItemType.Directory:
        case ItemType.DirectoryContainerHost:
          item = Path.Combine(Path.GetDirectoryName(mPath), item);
          break;

        case ItemType.File:
        case ItemType.FileContainer:
          item = Path.Combine(Path.GetDirectoryName(mPath), item + Path.GetExtension(mPath));
          break;

        default:
          throw new ArgumentException(string.Format("Unexpected item type: {0}", mType));
      }

      return item;
    }

    /// <summary>Executes the cancel command.</summary>
    /// <param name="parameter">Command parameter.</param>
    protected internal void CancelExecute(object parameter)
    {
      CloseWindow = true;
    }

    /// <summary>Validates this instance.</summary>
    /// <returns>TRUE - validation successful. FALSE - validation failed.</returns>
    /// <exception cref="ArgumentException">Unexpected item type: <see cref="mType"/></exception>
    public override bool Validate()
    {
      // The checks run from cheapest to costliest and stop at the first failure, so only one error
      // is shown at a time.
      if (string.IsNullOrWhiteSpace(NewName))
      {
        RaiseError(nameof(NewName), "Field is empty");
        return false;
      }

      // Path.GetInvalidFileNameChars also covers path separators, so a name cannot move the item
      // to another folder.
      if (NewName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
      {
        RaiseError(nameof(NewName), INVALID_FILE_NAME_CHARACTERS);
        return false;
      }

      if (!mFileNamingRulesService.IsValidName(NewName))
      {
        RaiseError(nameof(NewName), "Invalid name");
        return false;
      }

      // Only files pass the file ID, which the file check may use to tell the item apart from
      // others.
      string errorMessage;
      switch (mType)
      {
        case ItemType.File:
        case ItemType.FileContainer:
          if (!mFileNameValidationService.IsValidFileName(NewName.Trim(), mPath, mFileId, out errorMessage))
          {
            RaiseError(nameof(NewName), errorMessage);
            return false;
          }
          break;

        case ItemType.Directory:
        case ItemType.DirectoryContainerHost:
          if (!mFileNameValidationService.IsValidDirectoryName(NewName.Trim(), mPath, out errorMessage))
          {
            RaiseError(nameof(NewName), errorMessage);
            return false;
          }
          break;

        default:
          throw new ArgumentException(string.Format("Unexpected item type: {0}", mType));
      }

      // The base checks run only after every rename-specific rule has passed.
      return base.Validate();
    }
  }
}
