/*
 * Drives a dialog that collects the name and location of a new workspace item. InitializeDialog
 * takes a NewFileModel, picks the header texts from its template id and proposes a free name
 * through the workspace path service; the view then edits Name and Location. AddCommand runs
 * Validate and, only if every check passes, stores the combined path in Result and sets
 * CloseWindow. CancelCommand sets CloseWindow without touching Result. InitializeDialog has to run
 * before Add, because TemplateId and Extension are filled only there.
 */
namespace Torrovio.Studio.ViewModels
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;

    using Torrovio.Core.Shared;
    using Torrovio.Core.Shared.Services;
    using Torrovio.Core.Shared.ViewModels;
    using Torrovio.Shared;
    using Torrovio.Studio.Exports;
    using Torrovio.Studio.Services;
    using Torrovio.Studio.Shared;
    using Torrovio.Studio.Shared.Extensions;
    using Torrovio.Studio.Shared.Models;

    /// <summary>
    /// Provide access to the new file settings.
    /// </summary>
    public class NewFileViewModel : ModelBindableBase, IDialogResultProvider<string>, IDialogInitializer
    {
        /// <summary>
        /// Test constructor.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public NewFileViewModel()
        {
            // Only display fields are filled here; every service field stays null in an instance
            // built this way.
            this.NameHeader = "Add Test";
            this.Name = "Test";
            this.Location = @"C:\Path";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NewFileViewModel"/> class.
        /// </summary>
        /// <param name="serviceProvider">The Dependency Injection service.</param>
        /// <param name="commandFactory">The command factory.</param>
        /// <param name="workspacePathService">The workspace path service.</param>
        /// <param name="fileNamingRulesService">File naming rules service instance.</param>
        /// <param name="fileNameValidationService">File name validation service instance.</param>
        /// <param name="capabilitiesService">Capabilities service instance.</param>
        /// <param name="workspaceContainerService">Workspace container service instance.</param>
        public NewFileViewModel(
            IDIProvider serviceProvider,
            ICommandFactory commandFactory,
            IWorkspacePathService workspacePathService,
            IFileNamingRulesService fileNamingRulesService,
            IFileNameValidationService fileNameValidationService,
            ICapabilitiesService capabilitiesService,
            IWorkspaceContainerService workspaceContainerService)
            : base(serviceProvider)
        {
            this.mWorkspacePathService = workspacePathService;
            this.mCapabilitiesService = capabilitiesService;
            this.mWorkspaceContainerService = workspaceContainerService;
            this.mFileNamingRulesService = fileNamingRulesService;
            this.mFileNameValidationService = fileNameValidationService;
            // The three commands are built once and exposed through get-only properties, so
            // bindings keep the same instances for the dialog's lifetime.
            this.TextChangedCommand = commandFactory.CreateCommand(this.TextChangedExecute);
            this.AddCommand = commandFactory.CreateCommand(this.AddExecute);
            this.CancelCommand = commandFactory.CreateCommand(this.CancelExecute);
        }

        private readonly IWorkspacePathService mWorkspacePathService;

        private readonly ICapabilitiesService mCapabilitiesService;

        private readonly IWorkspaceContainerService mWorkspaceContainerService;

        private readonly IFileNamingRulesService mFileNamingRulesService;

        private readonly IFileNameValidationService mFileNameValidationService;

        /// <summary>
        /// Set to true by both AddExecute and CancelExecute; nothing in this class sets it back to
        /// false.
        /// </summary>
        private bool mCloseWindow;

        private string mAddNewHeader;

        private string mNameHeader;

        private string mName;

        private string mLocation;

        /// <summary>
        /// Holds the leading dot as returned by Path.GetExtension, or an empty string for folders,
        /// and is appended directly to the name in GetFileName.
        /// </summary>
        private string mExtension;

        private const string DIRECTORY_ALREADY_EXISTS = "Directory already exists";

        private const string INVALID_FILE_NAME_CHARACTERS = "Invalid file name characters";

        private const string INVALID_PATH_CHARACTERS = "Invalid path characters";

        /// <summary>
        /// Built once per instance from the platform's invalid path characters; Validate tests each
        /// character of Location against this string.
        /// </summary>
        private readonly string mInvalidPath = new string(Path.GetInvalidPathChars());

        /// <summary>
        /// Built once per instance from the platform's invalid file name characters; Validate tests
        /// each character of Name against this string.
        /// </summary>
        private readonly string mInvalidFileName = new string(Path.GetInvalidFileNameChars());

        /// <summary>
        /// Gets or sets the dialog result.
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// Initialize the dialog.
        /// </summary>
        /// <param name="arguments">The arguments as new file model.</param>
        public void InitializeDialog(object arguments = null)
        {
            // A null argument or any other type fails the cast and throws, just as an unknown
            // TemplateId does in the default branch.
            var model = arguments as NewFileModel;
            if (model == null)
            {
                throw new ArgumentException($"Expected argument of {typeof(NewFileModel)} type.");
            }

            switch (model.TemplateId)
            {
                // Several template ids share one header pair: "1000" and "1080" here, and "3000",
                // "3100" and "3200" further down.
                case "1000":
                case "1080":
                    this.AddNewHeader = "Add new automation";
                    this.NameHeader = "Automation name";
                    break;
                case "1050":
                    this.AddNewHeader = "Add new utility";
                    this.NameHeader = "Utility name";
                    break;
                case "4000":
                    // For a scoped form the model path may lie inside a container file; when the
                    // container service resolves it, the container file's own path is used to look
                    // up the type name. The headers are then built from GetLastWord of that type
                    // name, lowercased only in AddNewHeader.
                    if (model.Scoped)
                    {
                        var filePath = model.Path;
                        var file = this.mWorkspaceContainerService.GetContainerFileByPath(filePath);
                        if (file != null)
                        {
                            filePath = file.Path;
                        }

                        this.mCapabilitiesService.GetFileTypeInfo(filePath, out _, out var fileTypeName);

                        this.AddNewHeader = $"Add new {fileTypeName.GetLastWord().ToLower()} form";
                        this.NameHeader = $"{fileTypeName.GetLastWord()} form name";
                    }
                    else
                    {
                        this.AddNewHeader = "Add new form";
                        this.NameHeader = "Form name";
                    }

                    break;
                case "4500":
                    this.AddNewHeader = "Add new application bar";
                    this.NameHeader = "Application bar name";
                    break;
                case "5000":
                    this.AddNewHeader = "Add new Citrix context";
                    this.NameHeader = "Context name";
                    break;
                case "3000":
                case "3100":
                case "3200":
                    this.AddNewHeader = "Add new application";
                    this.NameHeader = "Application name";
                    break;
                case "500":
                    this.AddNewHeader = "Add new folder";
                    this.NameHeader = "Folder name";
                    break;
                default:
                    throw new ArgumentException("Invalid template type: " + model.TemplateId);
            }

            // Template "500" gets no extension and its name from GetNewDirectoryPath; every other
            // template keeps the extension of model.Name and takes its name from GetNewFilePath.
            // For example, with model.Name "Main.xyz" Extension becomes ".xyz", and if
            // GetNewFilePath returned C:\W\Main1.xyz, Name would be "Main1".
            if (model.TemplateId == "500")
            {
                this.Extension = string.Empty;
                this.Name = Path.GetFileNameWithoutExtension(this.mWorkspacePathService.GetNewDirectoryPath(model.Path, model.Name));
            }
            else
            {
                this.Extension = Path.GetExtension(model.Name);
                this.Name = Path.GetFileNameWithoutExtension(this.mWorkspacePathService.GetNewFilePath(model.Path, model.Name));
            }

            // TemplateId is stored here so that Validate can tell the folder case apart later.
            this.Location = model.Path;
            this.TemplateId = model.TemplateId;
        }

        /// <summary>
        /// Gets or sets whether to close the window.
        /// </summary>
        public bool CloseWindow
        {
            get
            {
                return this.mCloseWindow;
            }

            set
            {
                this.mCloseWindow = value;
                this.RaisePropertyChanged("CloseWindow");
            }
        }

        /// <summary>
        /// Gets or sets the add new header.
        /// </summary>
        public string AddNewHeader
        {
            get
            {
                return this.mAddNewHeader;
            }

            set
            {
                this.mAddNewHeader = value;
                this.RaisePropertyChanged("AddNewHeader");
            }
        }

        /// <summary>
        /// Gets of sets the name header.
        /// </summary>
        public string NameHeader
        {
            get
            {
                return this.mNameHeader;
            }

            set
            {
                this.mNameHeader = value;
                this.RaisePropertyChanged("NameHeader");
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.mName;
            }

            set
            {
                this.mName = value;
                this.RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        public string Location
        {
            get
            {
                return this.mLocation;
            }

            set
            {
                // Leading and trailing spaces are dropped on every assignment, so " C:\W " is
                // stored as "C:\W"; a null value stays null.
                this.mLocation = value?.Trim();
                this.RaisePropertyChanged("Location");
            }
        }

        /// <summary>
        /// Gets or sets the extension.
        /// </summary>
        public string Extension
        {
            get
            {
                return this.mExtension;
            }

            set
            {
                // Trimmed the same way as Location, so a space typed around the extension never
                // reaches GetFileName.
                this.mExtension = value?.Trim();
                this.RaisePropertyChanged("Extension");
            }
        }

        /// <summary>
        /// Gets or sets the template ID.
        /// </summary>
        protected internal string TemplateId { get; set; }

        /// <summary>
        /// Gets the text changed command instance.
        /// </summary>
        public ICommand TextChangedCommand { get; }

        /// <summary>
        /// Gets the add command instance.
        /// </summary>
        public ICommand AddCommand { get; }

        /// <summary>
        /// Gets the cancel command instance.
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Name text changed execution.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected internal void TextChangedExecute(object parameter)
        {
            // Only raises a change notification named after AddCommand; no validation runs while
            // the text is being typed.
            this.RaisePropertyChanged("AddCommand");
        }

        /// <summary>
        /// Add execution.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected internal void AddExecute(object parameter)
        {
            // On failure the errors were already raised by Validate, and Result and CloseWindow
            // keep their previous values.
            if (!this.Validate())
            {
                return;
            }

            // Result receives the full path built from Location, the trimmed name and the
            // extension.
            this.Result = this.GetFileName();

            this.CloseWindow = true;
        }

        /// <summary>
        /// Gets the file name.
        /// </summary>
        /// <returns>Gets the file path.</returns>
        protected internal virtual string GetFileName()
        {
            // Validate runs this only after confirming Name is not blank. Only Name is trimmed
            // here; the extension is appended without a separator, so Name "Main " with Extension
            // ".xyz" at Location "C:\W" gives C:\W\Main.xyz.
            var fileName = this.Name.Trim();
            return Path.Combine(this.Location, fileName + this.mExtension);
        }

        /// <summary>
        /// Cancel add execution command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected internal void CancelExecute(object parameter)
        {
            // Closing without setting Result leaves it at whatever value it held before, null for
            // a fresh dialog.
            this.CloseWindow = true;
        }

        /// <summary>
        /// Validate the user settings.
        /// </summary>
        /// <returns>Whether the settings are valid or not.</returns>
        public override bool Validate()
        {
            // The checks run in order and the first failure wins; a blank Location is also
            // reported against Name.
            if (string.IsNullOrWhiteSpace(this.Name) || string.IsNullOrWhiteSpace(this.Location))
            {
                this.RaiseError(nameof(this.Name), "Field is empty");
                return false;
            }

            // The character test runs on Name as entered, before any trimming.
            if (this.Name.Any(c => this.mInvalidFileName.Contains(c)))
            {
                this.RaiseError(nameof(this.Name), INVALID_FILE_NAME_CHARACTERS);
                return false;
            }

            // This error is raised without a property name, unlike the other checks.
            if (this.Location.Any(c => this.mInvalidPath.Contains(c)))
            {
                this.RaiseError(INVALID_PATH_CHARACTERS);
                return false;
            }

            // The naming rules service sees the untrimmed Name, while the path used below is built
            // from the trimmed one.
            if (!this.mFileNamingRulesService.IsValidName(this.Name))
            {
                this.RaiseError(nameof(this.Name), "Invalid name");
                return false;
            }

            // Folders are checked with Directory.Exists against the real file system; every other
            // template is passed to the validation service, whose error message is shown as given.
            var filePath = this.GetFileName();
            if (this.TemplateId == "500")
            {
                if (Directory.Exists(filePath))
                {
                    this.RaiseError(nameof(this.Name), DIRECTORY_ALREADY_EXISTS);
                    return false;
                }
            }
            else
            {
                if (!this.mFileNameValidationService.IsValidFileName(filePath, this.Location, out var filenameError))
                {
                    this.RaiseError(nameof(this.Name), filenameError);
                    return false;
                }
            }

            // The base validation runs only once all the checks in this method have passed.
            return base.Validate();
        }
    }
}
