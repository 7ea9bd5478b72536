#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Workspace;
using Torrovio.Shared;

namespace Torrovio.Studio.ViewModels;

/// <summary>
/// Base file existing view model.
/// </summary>
public class BaseFileExistingViewModel : ModelBindableBase
{
    /// <summary>
    /// Workspace service.
    /// </summary>
    private readonly IWorkspaceService mWorkspaceService;

    /// <summary>
    /// Capabilities service.
    /// </summary>
    private readonly ICapabilitiesService mCapabilitiesService;

    /// <summary>
    /// File service.
    /// </summary>
    private readonly IFileService mFileService;

    /// <summary>
    /// Invalid file names characters.
    /// </summary>
    private readonly string mInvalidFileName;

    /// <summary>
    /// Existing file path.
    /// </summary>
    private string? mExistingFilePath;

    /// <summary>
    /// New name.
    /// </summary>
    private string? mNewName;

    /// <summary>
    /// Close window flag.
    /// </summary>
    private bool mCloseWindow;

    /// <summary>
    /// Generate new ID flag.
    /// </summary>
    private bool mGenerateNewId;

    /// <summary>
    /// File required.
    /// </summary>
    private const string FILE_REQUIRED = "File name required.";

    /// <summary>
    /// File does not exist.
    /// </summary>
    private const string FILE_NOT_EXIST = "File does not exist.";

    /// <summary>
    /// Own project file.
    /// </summary>
    private const string OWN_PROJECT_FILE = "Cannot add file from its own project.";

    /// <summary>
    /// New name required.
    /// </summary>
    private const string NEW_NAME_REQUIRED = "New name required.";

    /// <summary>
    /// Invalid file name characters.
    /// </summary>
    private const string INVALID_FILE_NAME_CHARACTERS = "New name contains invalid characters.";

    /// <summary>
    /// Include child files flag.
    /// </summary>
    private bool mIncludeChildFiles = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseFileExistingViewModel"/> class.
    /// </summary>
    /// <param name="commandFactory">Command factory.</param>
    /// <param name="workspaceService">Workspace service.</param>
    /// <param name="capabilitiesService">Capabilities service.</param>
    /// <param name="fileService">File service.</param>
    public BaseFileExistingViewModel(ICommandFactory commandFactory, IWorkspaceService workspaceService, ICapabilitiesService capabilitiesService, IFileService fileService)
    {
        mWorkspaceService = workspaceService;
        mCapabilitiesService = capabilitiesService;
        mFileService = fileService;

        // Joined into one string so each character of a proposed name can be tested with Contains.
        mInvalidFileName = new string(mFileService.GetInvalidFileNameChars());

        // Browse and Add bind to virtual methods, so a derived class supplies their behavior by
        // overriding; the base versions do nothing.
        CancelCommand = commandFactory.CreateCommand(CancelExecute);
        BrowseCommand = commandFactory.CreateCommand(BrowseExecute);
        AddCommand = commandFactory.CreateCommand(AddExecute);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseFileExistingViewModel"/> class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    protected BaseFileExistingViewModel()
    {
        // Main window support
        ExistingFilePath = "C:\\Path";
        NewName = "Test";
    }

    #region properties

    /// <summary>
    /// Gets or sets the close window value.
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
    /// Gets or sets the name value.
    /// </summary>
    public string? NewName
    {
        get => mNewName;
        set
        {
            mNewName = value;
            RaisePropertyChanged(nameof(NewName));
        }
    }

    /// <summary>
    /// Gets the IncludeChildFiles visibility value.
    /// </summary>
    public Visibility IncludeChildFilesVisibility =>
        string.IsNullOrWhiteSpace(ExistingFilePath) || !mFileService.FileExists(ExistingFilePath) || !mCapabilitiesService.IsContainerFile(ExistingFilePath)
            ? Visibility.Collapsed
            : Visibility.Visible;

    /// <summary>
    /// Gets or sets the path value.
    /// </summary>
    public string? ExistingFilePath
    {
        get => mExistingFilePath;
        set
        {
            mExistingFilePath = value;
            RaisePropertyChanged(nameof(ExistingFilePath));
            // Visibility of the include-child-files option is computed from this path, so its
            // change is raised too; without it the option would stay stale after the path changes.
            RaisePropertyChanged(nameof(IncludeChildFilesVisibility));
        }
    }

    /// <summary>
    /// Gets or sets the GenerateNewId value.
    /// </summary>
    public bool GenerateNewId
    {
        get => mGenerateNewId;
        set
        {
            mGenerateNewId = value;
            RaisePropertyChanged(nameof(GenerateNewId));
        }
    }

    /// <summary>
    /// Gets or sets the include child files flag.
    /// </summary>
    public bool IncludeChildFiles
    {
        get => mIncludeChildFiles;
        set
        {
            mIncludeChildFiles = value;
            RaisePropertyChanged(nameof(IncludeChildFiles));
        }
    }

    /// <summary>
    /// Gets the add command.
    /// </summary>
    public ICommand AddCommand { get; }

    /// <summary>
    /// Gets the cancel command.
    /// </summary>
    public ICommand CancelCommand { get; }

    /// <summary>
    /// Gets the browse command.
    /// </summary>
    public ICommand BrowseCommand { get; }

    /// <summary>
    /// Gets the extension.
    /// </summary>
    protected internal string? Extension
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the new file path.
    /// </summary>
    protected internal string? NewFilePath
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets or sets the directory.
    /// </summary>
    protected internal string? Directory
    {
        get;
        internal set;
    }

    #endregion

    #region methods

    /// <summary>
    /// Execute cancel.
    /// </summary>
    /// <param name="parameter">Parameter (unused).</param>
    protected internal void CancelExecute(object parameter) => CloseWindow = true;

    /// <summary>
    /// Execute browse.
    /// </summary>
    /// <param name="parameter">Parameter (unused).</param>
    [ExcludeFromCodeCoverage]
    protected internal virtual void BrowseExecute(object parameter)
    {
    }

    /// <summary>
    /// Execute add.
    /// </summary>
    /// <param name="parameter">Parameter (unused).</param>
    [ExcludeFromCodeCoverage]
    protected internal virtual void AddExecute(object parameter)
    {
    }

    /// <summary>
    /// Gets the new file path.
    /// </summary>
    /// <param name="fileName">File name.</param>
    protected internal string GetNewFilePath(string fileName) =>
        mCapabilitiesService.IsContainerFile(Path.GetExtension(fileName))
            ? Path.Combine(Directory!, Path.GetFileNameWithoutExtension(fileName), fileName)
            : Path.Combine(Directory!, fileName);

    /// <summary>
    /// Gets the container import extensions.
    /// </summary>
    protected internal IEnumerable<string> GetContainerImportExtensions()
    {
        // ToList gives a separate list, so entries can be removed without touching the service's
        // sequence.
        var importExtensions = mCapabilitiesService.GetImportExtensions().ToList();

        var containerFile = mWorkspaceService.SelectedPath;
        // Filtering applies only when the selected workspace item is a container file; otherwise
        // every import extension is returned.
        if (!string.IsNullOrEmpty(containerFile) && mCapabilitiesService.IsContainerFile(containerFile))
        {
            // Iterates a second copy because removing from the list being enumerated would throw
            // InvalidOperationException.
            foreach (var extension in importExtensions.ToList())
            {
                if (!mCapabilitiesService.SupportsContainerChild(containerFile, extension))
                {
                    importExtensions.Remove(extension);
                }
            }
        }

        return importExtensions;
    }

    /// <summary>
    /// Validates the instance.
    /// </summary>
    public override bool Validate()
    {
        // Errors from a previous run are cleared first; each run reports at most one error because
        // every failed check returns at once.
        ClearErrors();

        // Trimming writes back through the setter, so the view shows the trimmed path and the
        // option visibility is refreshed.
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

        // Prefix match on the directory, ignoring case: a file in the project folder or in any
        // folder below it is refused.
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

        // Splits at the last dot: "Arm.v2.cell" gives name "Arm.v2" and extension "cell"; with no
        // dot the whole text is the name and the extension is empty.
        var extensionIndex = NewName.LastIndexOf('.');
        var name = extensionIndex == -1 ? NewName : NewName.Substring(0, extensionIndex);
        var extension = extensionIndex == -1 ? string.Empty : NewName.Substring(extensionIndex + 1);

        // Both parts are tested; the separating dot is excluded by the split.
        if (name.Any(c => mInvalidFileName.Contains(c)) || extension.Any(c => mInvalidFileName.Contains(c)))
        {
            RaiseError(nameof(NewName), INVALID_FILE_NAME_CHARACTERS);
            return false;
        }

        // Without a typed extension the existing file's one is kept: NewName "Arm" and existing
        // "C:\In\Old.cell" give "Arm.cell". Directory must be set beforehand; when that extension
        // is a container, the file goes to a subfolder named after it, Directory\Arm\Arm.cell.
        NewFilePath = GetNewFilePath(string.IsNullOrWhiteSpace(extension) ? NewName + Path.GetExtension(ExistingFilePath) : NewName);
        // Taken from the final path, so it carries the leading dot, e.g. ".cell".
        Extension = Path.GetExtension(NewFilePath);

        // Base validation runs only after NewFilePath and Extension are set, and only when every
        // check above passed.
        return base.Validate();
    }

    #endregion
}
