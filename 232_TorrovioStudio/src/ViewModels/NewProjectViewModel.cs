/*
 * Drives a dialog that creates a new project, runs a multi-step quick-start wizard, or adds an
 * application to an open workspace, depending on the NewProjectType passed to InitializeDialog.
 * InitializeDialog must run first: it checks its arguments, proposes a name and location, stores
 * the template and sets panel texts for the chosen mode. The left and right action commands then
 * step through WizardStage values or finish. The right one calls Validate, which runs the check
 * for the current mode and stage, and on the last step fills Result and sets CloseWindow.
 * GetSelectedTemplate edits the shared Template in place, replacing wizard items with the item
 * chosen in SelectedTemplateGroup and renaming launcher and custom files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Models;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Templates;
using TemplateType = Torrovio.Studio.Shared.Models.TemplateType;
using TemplateItemType = Torrovio.Studio.Shared.Models.TemplateItemType;

namespace Torrovio.Studio.ViewModels
{
    /// <summary>
    /// View model for new project wizard dialog
    /// </summary>
    public class NewProjectViewModel : ModelBindableBase, IDialogResultProvider<ProjectWizardResult>, IDialogInitializer
    {
        // Services
        private readonly ISelectionDialogService mSelectionDialogService;
        private readonly IWorkspacePathService mWorkspacePathService;
        private readonly IFileNamingRulesService mFileNamingRulesService;
        private readonly IFileService mFileService;
        private readonly IFileNameValidationService mFileNameValidationService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IDIProvider mServiceProvider;

        // Private variables
        private readonly string mInvalidPath;
        /// <summary>
        /// Invalid file-name characters, used the same way to test Name and AutomationName.
        /// </summary>
        private readonly string mInvalidFileName;
        private NewProjectType mNewProjectType;
        private bool mCloseWindow;
        private string mName;
        private string mLocation;
        private string mTitle;
        private string mDescription;
        private string mAutomationName;
        private Visibility mProjectPanelVisibility;
        private Visibility mWizardPanelVisibility;
        private Visibility mLauncherPanelVisibility;
        private WizardStage mStage;
        private string mLeftActionText;
        private string mRightActionText;
        private string mLaunchRecordingMessage;
        private IEnumerable<TemplateGroupModel> mTemplateGroups;
        private TemplateGroupModel mSelectedTemplateGroup;

        // Private constants
        private const string ADD_ACTION_TEXT = "Add";
        private const string CREATE_ACTION_TEXT = "Create";
        private const string CANCEL_ACTION_TEXT = "Cancel";
        private const string BACK_ACTION_TEXT = "Back";
        private const string NEXT_ACTION_TEXT = "Next";
        private const string LAUNCH_RECORDER_ACTION_TEXT = "Launch recorder";
        private const string LAUNCH_PROJECT_ACTION_TEXT = "Launch project";
        private const string INVALID_LOCATION = "Invalid location";
        private const string FILE_ALREADY_EXISTS = "File already exists";
        private const string DIRECTORY_ALREADY_EXISTS = "Directory already exists";
        private const string LAUNCH_WITH_RECORDING = "Quick start will launch a recording session for application";
        private const string LAUNCH_WITHOUT_RECORDING = "Quick start will launch the project without recording";

        /// <summary>
        /// Need for designer
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public NewProjectViewModel()
        {
            // Placeholder values for the designer only; this constructor assigns no services and
            // creates no commands, so every command property stays null.
            Name = "Test";
            Location = @"C:\Path";
            NewProjectType = NewProjectType.NewProject;
            Stage = WizardStage.Project;
            LaunchRecordingMessage = LAUNCH_WITH_RECORDING;
        }

        public NewProjectViewModel(IDIProvider serviceProvider, ICommandFactory commandFactory, ISelectionDialogService selectionDialogService, IWorkspacePathService worskpacePathService, IFileNamingRulesService fileNamingRulesService, IFileService fileService, IFileNameValidationService fileNameValidationService, IWorkspaceIndexService workspaceIndexService) : base(serviceProvider)
        {
            // Assign services
            mSelectionDialogService = selectionDialogService;
            mWorkspacePathService = worskpacePathService;
            mFileNamingRulesService = fileNamingRulesService;
            mFileService = fileService;
            mFileNameValidationService = fileNameValidationService;
            mWorkspaceIndexService = workspaceIndexService;
            mServiceProvider = serviceProvider;

            // Initialize variables
            mInvalidPath = new string(mFileService.GetInvalidPathChars());
            // Both strings are built once here, so later validations do not query the file service
            // again.
            mInvalidFileName = new string(mFileService.GetInvalidFileNameChars());

            // Initialize commands
            TextChangedCommand = commandFactory.CreateCommand(TextChangedExecute);
            PathCommand = commandFactory.CreateCommand(PathExecute);
            LeftActionCommand = commandFactory.CreateCommand(LeftActionExecute);
            RightActionCommand = commandFactory.CreateCommand(RightActionExecute);
        }

        /// <summary>
        /// Assigned only by RightActionExecute on a finishing step, always before CloseWindow is
        /// set; closing through the left action never assigns it.
        /// </summary>
        public ProjectWizardResult Result { get; set; }

        public void InitializeDialog(object arguments = null)
        {
            // Check
            if (arguments is object[] args == false || args.Length < 2 || args.Length > 3)
            {
                throw new ArgumentException($"Expected argument of {typeof(object[])} type.");
            }
            var model = args[0] as TemplateModel;
            if (model == null)
            {
                throw new ArgumentException($"Expected argument of {typeof(TemplateModel)} type.");
            }
            if (model.Type != TemplateType.Project && model.Type != TemplateType.Workspace)
            {
                throw new ArgumentException($"Expected project type template instead of '{model.Name}'.");
            }
            // args[1] goes through ToString and Enum.TryParse, so either an enum value or its name
            // as text is accepted.
            if (!Enum.TryParse(args[1]?.ToString(), out NewProjectType projectType))
            {
                throw new ArgumentException($"Expected argument of {typeof(NewProjectType)} type.");
            }
            if (args.Length == 3 && (args[2] is string) == false)
            {
                throw new ArgumentException($"Expected argument of {typeof(string)} type.");
            }

            // An explicit directory in args[2] takes priority; otherwise GetBasePath picks one
            // from the open workspace or the dialog default.
            var path = args.Length == 3 ? args[2].ToString() : GetBasePath(projectType);
            // Adding an application proposes a free file name based on the template's main item.
            // Every other type proposes a free workspace path based on the template's own target
            // name.
            var fullPath = projectType == NewProjectType.Application ? mWorkspacePathService.GetNewFilePath(path, model.MainItem.TargetName) : mWorkspacePathService.GetNewWorkspacePath(path, model.TargetName);

            // Only the file name without its extension becomes Name. A path ending in
            // "Demo2.torrovioProject" gives "Demo2".
            Name = System.IO.Path.GetFileNameWithoutExtension(fullPath);
            Location = path;
            NewProjectType = projectType;
            // Template has to be set before the switch, because InitializeWizard and
            // GetTemplateGroups read Template.Items.
            Template = model;
            switch (NewProjectType)
            {
                case NewProjectType.NewProject:
                    InitializeNewProject();
                    break;
                case NewProjectType.Wizard:
                    InitializeWizard();
                    // Groups are built from the template's wizard items before any
                    // GetSelectedTemplate call, which later strips those items out of Template.
                    TemplateGroups = GetTemplateGroups();
                    break;
                case NewProjectType.Application:
                    InitializeWizardApplication();
                    TemplateGroups = GetTemplateGroups();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Created by the command factory in the service constructor, so each of the four commands
        /// is null after the designer constructor.
        /// </summary>
        public ICommand TextChangedCommand { get; }
        public ICommand PathCommand { get; }
        public ICommand LeftActionCommand { get; }
        public ICommand RightActionCommand { get; }

        public IEnumerable<TemplateGroupModel> TemplateGroups
        {
            get { return mTemplateGroups; }
            set
            {
                mTemplateGroups = value;
                RaisePropertyChanged("TemplateGroups");
            }
        }

        public TemplateGroupModel SelectedTemplateGroup
        {
            get
            {
                return mSelectedTemplateGroup;
            }
            set
            {
                mSelectedTemplateGroup = value;
                RaisePropertyChanged("SelectedTemplateGroup");

                // A newly chosen group that has no selected item defaults to its first item, or to
                // null if it has no items.
                if (mSelectedTemplateGroup.SelectedItemModel == null)
                {
                    mSelectedTemplateGroup.SelectedItemModel = mSelectedTemplateGroup.Items.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Read-through to the selected group's template object. No change notification is raised
        /// for this property here, so views depend on SelectedTemplateGroup notifications.
        /// </summary>
        public TemplateObject SelectedTemplateObject => SelectedTemplateGroup?.SelectedTemplateObject;
 
        public bool CloseWindow
        {
            get { return mCloseWindow; }
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged("CloseWindow");
            }
        }
        public string Name
        {
            get { return mName; }
            set
            {
                mName = value;
                RaisePropertyChanged("Name");
            }
        }

        public string AutomationName
        {
            get { return mAutomationName; }
            set
            {
                mAutomationName = value;
                RaisePropertyChanged("AutomationName");
            }
        }

        public string Location
        {
            get { return mLocation; }
            set
            {
                mLocation = value;
                RaisePropertyChanged("Location");
            }
        }

        public string Title
        {
            get { return mTitle; }
            set
            {
                mTitle = value;
                RaisePropertyChanged("Title");
            }
        }

        public string Description
        {
            get { return mDescription; }
            set
            {
                mDescription = value;
                RaisePropertyChanged("Description");
            }
        }

        public string LeftActionText
        {
            get { return mLeftActionText; }
            set
            {
                mLeftActionText = value;
                RaisePropertyChanged("LeftActionText");
            }
        }

        public string RightActionText
        {
            get { return mRightActionText; }
            set
            {
                mRightActionText = value;
                RaisePropertyChanged("RightActionText");
            }
        }

        public Visibility ProjectPanelVisibility
        {
            get { return mProjectPanelVisibility; }
            set
            {
                mProjectPanelVisibility = value;
                RaisePropertyChanged("ProjectPanelVisibility");
            }
        }

        public Visibility LauncherPanelVisibility
        {
            get { return mLauncherPanelVisibility; }
            set
            {
                mLauncherPanelVisibility = value;
                RaisePropertyChanged("LauncherPanelVisibility");
            }
        }

        public Visibility WizardPanelVisibility
        {
            get { return mWizardPanelVisibility; }
            set
            {
                mWizardPanelVisibility = value;
                RaisePropertyChanged("WizardPanelVisibility");
            }
        }

        public TemplateModel Template { get; set; }
        /// <summary>
        /// Raises a change on every assignment, including one that sets the same value again.
        /// </summary>
        public NewProjectType NewProjectType { get => mNewProjectType; protected internal set { mNewProjectType = value; RaisePropertyChanged("NewProjectType"); } }

        public WizardStage Stage
        {
            get
            {
                return mStage;
            }
            set
            {
                // The field is stored before the dependent texts and panel visibilities are set,
                // and "Stage" is raised only after all of them, so bindings see a consistent set.
                // A value outside the four cases keeps the previous texts and panels.
                mStage = value;
                switch (mStage)
                {
                    case WizardStage.Project:
                        Description = "New project";
                        LeftActionText = CANCEL_ACTION_TEXT;
                        RightActionText = NEXT_ACTION_TEXT;
                        ProjectPanelVisibility = Visibility.Visible;
                        WizardPanelVisibility = Visibility.Collapsed;
                        LauncherPanelVisibility = Visibility.Collapsed;
                        break;
                    case WizardStage.Application:
                        Description = "Set up application";
                        LeftActionText = BACK_ACTION_TEXT;
                        RightActionText = NEXT_ACTION_TEXT;
                        ProjectPanelVisibility = Visibility.Collapsed;
                        WizardPanelVisibility = Visibility.Visible;
                        LauncherPanelVisibility = Visibility.Collapsed;
                        break;
                    case WizardStage.LaunchRecorder:
                        Description = "Create automation";
                        LeftActionText = BACK_ACTION_TEXT;
                        RightActionText = LAUNCH_RECORDER_ACTION_TEXT;
                        ProjectPanelVisibility = Visibility.Collapsed;
                        WizardPanelVisibility = Visibility.Collapsed;
                        LauncherPanelVisibility = Visibility.Visible;
                        // Both launch stages show the same panel; only this message and the right
                        // button text tell them apart.
                        LaunchRecordingMessage = LAUNCH_WITH_RECORDING;
                        break;
                    case WizardStage.LaunchProject:
                        Description = "Create automation";
                        LeftActionText = BACK_ACTION_TEXT;
                        RightActionText = LAUNCH_PROJECT_ACTION_TEXT;
                        ProjectPanelVisibility = Visibility.Collapsed;
                        WizardPanelVisibility = Visibility.Collapsed;
                        LauncherPanelVisibility = Visibility.Visible;
                        LaunchRecordingMessage = LAUNCH_WITHOUT_RECORDING;
                        break;
                    default:
                        break;
                }
                RaisePropertyChanged("Stage");
            }
        }


        public string LaunchRecordingMessage
        {
            get
            {
                return mLaunchRecordingMessage;
            }
            set
            {
                mLaunchRecordingMessage = value;
                RaisePropertyChanged("LaunchRecordingMessage");
            }
        }

        /// <summary>
        /// Single-page creation: Stage is not assigned, so the Description set by the Stage setter
        /// is not applied in this mode.
        /// </summary>
        protected internal void InitializeNewProject()
        {
            Title = "Create new project";
            LeftActionText = CANCEL_ACTION_TEXT;
            RightActionText = CREATE_ACTION_TEXT;
            ProjectPanelVisibility = Visibility.Visible;
            WizardPanelVisibility = Visibility.Collapsed;
            LauncherPanelVisibility = Visibility.Collapsed;
        }

        protected internal void InitializeWizardApplication()
        {
            // Stage is set first because its setter writes Description and the button texts. The
            // three lines after it override those values, so reversing the order would leave
            // "Back" and "Next" on the buttons.
            Stage = WizardStage.Application;
            Description = "Add new application";
            LeftActionText = CANCEL_ACTION_TEXT;
            RightActionText = ADD_ACTION_TEXT;
        }

        protected internal void InitializeWizard()
        {
            Title = "Quick start";
            Stage = WizardStage.Project;
            // The automation name proposed in the wizard comes from the first launcher item; for a
            // TargetName "Login.flow" it becomes "Login". Without a launcher, AutomationName stays
            // unset.
            var launcher = Template.Items.FirstOrDefault(i => i.Type == TemplateItemType.Launcher);
            if (launcher != null)
            {
                AutomationName = System.IO.Path.GetFileNameWithoutExtension(launcher.TargetName);
            }
        }

        protected internal void TextChangedExecute(object parameter)
        {
            // The parameter is ignored. Each text change raises a change for RightActionCommand so
            // bindings on that command are refreshed.
            RaisePropertyChanged("RightActionCommand");
        }

        protected internal void PathExecute(object parameter)
        {
            // A cancelled folder dialog returns null or empty, and the current Location is kept.
            var path = mSelectionDialogService.GetDirectory("Select new project location");
            if (string.IsNullOrEmpty(path) == false)
            {
                Location = path;
            }
        }

        protected internal string GetProjectFileName()
        {
            // Name is trimmed, but Location is used as is. Name " Demo " with Location "C:\Work"
            // gives "C:\Work\Demo\Demo.torrovioProject".
            var name = Name.Trim();

            return System.IO.Path.Combine(Location, name, name + ".torrovioProject");
        }

        /// <summary>
        /// Checks stop at the first failure and raise exactly one error, so the user sees one
        /// problem at a time.
        /// </summary>
        protected internal bool ValidateCreateProject()
        {
            // Check Name
            if (string.IsNullOrWhiteSpace(Name))
            {
                this.RaiseError("Name", "Field is empty");
                return false;
            }
            else if (Name.Any(c => mInvalidFileName.Contains(c)) || Name.EndsWith(".", StringComparison.OrdinalIgnoreCase) || !mFileNamingRulesService.IsValidName(Name))
            {
                this.RaiseError("Name", "Invalid name");
                return false;
            }

            // Check Location
            if (string.IsNullOrWhiteSpace(Location))
            {
                this.RaiseError("Location", "Field is empty");
                return false;
            }
            else if (Location.Any(c => mInvalidPath.Contains(c)))
            {
                this.RaiseError("Location", INVALID_LOCATION);
                return false;
            }

            // Check project file
            var fileName = GetProjectFileName();
            // The file test comes before the directory test because an existing project file
            // implies an existing folder. Checking the file first gives the more specific message
            // on Name.
            if (System.IO.File.Exists(fileName))
            {
                this.RaiseError("Name", FILE_ALREADY_EXISTS);
                return false;
            }
            // The project folder itself must not exist, even if it is empty. With Location
            // "C:\Work" and Name "Demo", an existing "C:\Work\Demo" fails here with the error on
            // Location.
            if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(fileName)))
            {
                this.RaiseError("Location", DIRECTORY_ALREADY_EXISTS);
                return false;
            }

            return base.Validate();
        }

        protected internal bool ValidateCreateApplication()
        {
            // In the wizard, a group whose selected template is valid and whose template object
            // has no name passes at once, skipping the name checks and base.Validate.
            if(NewProjectType == NewProjectType.Wizard && SelectedTemplateGroup != null && SelectedTemplateGroup.IsSelectedTemplateValid && SelectedTemplateObject.Name == null)
            {
                return true;
            }
            // With nothing selected the check fails without raising any error.
            if (SelectedTemplateObject == null)
            {
                return false;
            }

            // The template object reports which property failed and why, so the error is attached
            // to that field.
            if (!SelectedTemplateObject.IsValid(out var propertyName, out var message))
            {
                this.RaiseError(propertyName, message);
                return false;
            }

            if (!mFileNamingRulesService.IsValidName(SelectedTemplateObject.Name))
            {
                this.RaiseError(SelectedTemplateObject.GetNamePropertyDescription(), "Invalid name");
                return false;
            }
            // The file-name clash check runs only when adding to an open workspace. Only in that
            // case is the extension of the main item added to the trimmed name.
            if (NewProjectType==NewProjectType.Application && mWorkspaceIndexService.IsOpen())
            {
                // GetSelectedTemplate edits Template here (items cleared, selection added), so
                // this validation already changes the template before the user confirms.
                var extension = System.IO.Path.GetExtension(GetSelectedTemplate().MainItem.Name);
                var validationMessage = string.Empty;
                // A name " Orders " with main item "Main.flow" is checked as "Orders.flow" inside
                // Location. On failure the error shown is FILE_ALREADY_EXISTS.
                var result = mFileNameValidationService.IsValidFileName(SelectedTemplateObject.Name.Trim() + extension,
                    Location,
                    out validationMessage);
                if (!result)
                {
                    this.RaiseError(SelectedTemplateObject.GetNamePropertyDescription(), FILE_ALREADY_EXISTS);
                    return false;
                }

            }

            return base.Validate();
        }

        protected internal bool ValidateLaunchScreen()
        {
            // Check Name
            if (string.IsNullOrWhiteSpace(AutomationName))
            {
                this.RaiseError("AutomationName", "Field is empty");
                return false;
            }
            else if (AutomationName.Any(c => mInvalidFileName.Contains(c)) || !mFileNamingRulesService.IsValidName(AutomationName))
            {
                this.RaiseError("AutomationName", "Invalid name");
                return false;
            }
            // The automation name may not equal the selected template object's name, ignoring
            // case, so "Orders" and "orders" clash.
            if (string.Equals(SelectedTemplateObject.Name, AutomationName, StringComparison.OrdinalIgnoreCase))
            {
                this.RaiseError("AutomationName", "Invalid name");
                return false;
            }
            return base.Validate();
        }


        protected internal void LeftActionExecute(object parameter)
        {
            // Errors are cleared before stepping back so messages from the page being left are not
            // shown on the previous page.
            this.ClearErrors();
            switch (NewProjectType)
            {            
                case NewProjectType.NewProject:
                case NewProjectType.Application:
                    CloseWindow = true;
                    break;
                case NewProjectType.Wizard:
                    // The wizard steps back one page: Application to Project, and either launch
                    // page to Application. On the Project page the left button cancels and closes
                    // the dialog.
                    switch (Stage)
                    {
                        case WizardStage.Project:
                            CloseWindow = true;
                            break;
                        case WizardStage.Application:
                            Stage = WizardStage.Project;
                            break;
                        case WizardStage.LaunchRecorder:
                        case WizardStage.LaunchProject:
                            Stage = WizardStage.Application;
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        protected internal void RightActionExecute(object parameter)
        {
            // Skip if validation failed
            if (Validate() == false)
            {
                return;
            }
            switch (NewProjectType)
            {
                
                case NewProjectType.NewProject:
                    // A plain new project keeps Template unchanged. Only the computed project file
                    // path is added.
                    Result = new ProjectWizardResult() { FileName = GetProjectFileName(), Model = Template };
                    CloseWindow = true;
                    break;
                case NewProjectType.Application:
                    var template = GetSelectedTemplate();
                    // The selected template is retyped as Application, and FileName carries the
                    // target directory rather than a file path.
                    template.Type = TemplateType.Application;
                    Result = new ProjectWizardResult() { FileName = Location, Model = template };
                    CloseWindow = true;
                    break;
                case NewProjectType.Wizard:
                    switch (Stage)
                    {
                        case WizardStage.Project:
                            Stage = WizardStage.Application;
                            break;
                        case WizardStage.Application:
                            // Browser-based groups lead to the recorder page. Every other wizard
                            // type leads to the launch-project page.
                            Stage = SelectedTemplateGroup.WizardType == TemplateWizardType.FromBrowser ? WizardStage.LaunchRecorder : WizardStage.LaunchProject;
                            break;
                        case WizardStage.LaunchRecorder:
                            // LaunchRecording keeps the default value of ProjectWizardResult here;
                            // only the launch-project page sets it explicitly to false.
                            Result = new ProjectWizardResult() { FileName = GetProjectFileName(), Model = GetSelectedTemplate() };
                            CloseWindow = true;
                            break;
                        case WizardStage.LaunchProject:
                            Result = new ProjectWizardResult() { FileName = GetProjectFileName(), Model = GetSelectedTemplate(), LaunchRecording = false };
                            CloseWindow = true;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Edits Template in place and returns the same instance, so every caller and any earlier
        /// Result share these changes.
        /// </summary>
        protected internal TemplateModel GetSelectedTemplate()
        {
            if (NewProjectType == NewProjectType.Application)
            {
                // Adding an application keeps only the chosen item. For other types the base
                // project items stay and only wizard items are dropped.
                Template.Items.Clear();
            }
            else
            {
                // Remove all wizard items
                Template.Items.RemoveAll(i => i.WizardType != TemplateWizardType.None);
            } 

            // Add selection
            Template.Items.Add(SelectedTemplateGroup.SelectedItemModel);

            // Rename launcher file
            var launcher = Template.Items.FirstOrDefault(i => i.Type == TemplateItemType.Launcher);
            if (launcher != null)
            {
                // Only the base name changes and the extension is kept: AutomationName "Checkout"
                // with TargetName "Login.flow" gives "Checkout.flow".
                launcher.TargetName = AutomationName + System.IO.Path.GetExtension(launcher.TargetName);
            }

            // Rename file
            var files = Template.Items.Where(i => i.Type == TemplateItemType.CustomFile);
            if (files != null)
            {
                foreach (var file in files)
                {
                    // The "name" parameter is matched ignoring case. An empty or missing value
                    // leaves TargetName as it is; a value "Orders" with TargetName "data.csv"
                    // gives "Orders.csv".
                    var nameParam = file.Parameters.FirstOrDefault(p => p.Name.Equals("name", StringComparison.OrdinalIgnoreCase));
                    if (nameParam != null && !string.IsNullOrEmpty(nameParam.Value))
                    {
                        // Use original name from parameters
                        file.TargetName = nameParam.Value + System.IO.Path.GetExtension(file.TargetName);
                    }
                }
            }

            return Template;
        }

        // Get template groups
        protected internal IEnumerable<TemplateGroupModel> GetTemplateGroups()
        {
            // Wizard items are grouped into one TemplateGroupModel per WizardType, each holding
            // its items as a list. ToDictionary runs at once, but the final Select is deferred, so
            // every enumeration of the result creates new group objects over the same item lists.
            return Template.Items.FindAll(i => i.WizardType != TemplateWizardType.None).GroupBy(u => u.WizardType).ToDictionary(g => g.Key, g => g.ToList()).Select(i => new TemplateGroupModel { WizardType = i.Key, Items = i.Value });
        }

        protected internal string GetBasePath(NewProjectType projectType)
        {
            string basePath = null;

            // Only adding an application looks at the workspace; every other type goes straight to
            // the default path.
            if (projectType == NewProjectType.Application)
            {
                // Retrieve base path
                var workspaceService = mServiceProvider.GetInstance<IWorkspaceService>();
                basePath = workspaceService.SelectedPath;
                if (string.IsNullOrEmpty(basePath))
                {
                    // With no selection in the workspace, the folder holding the workspace file is
                    // used instead.
                    basePath = System.IO.Path.GetDirectoryName(workspaceService.WorkspaceFile);
                }

                // If selected path is not a directory, retrieve parent folder.
                if (string.IsNullOrEmpty(basePath) == false && System.IO.Directory.Exists(basePath) == false)
                {
                    // A selected path that is not an existing directory, such as a file
                    // "C:\Work\Flows\Main.flow", is replaced by its parent folder "C:\Work\Flows".
                    basePath = System.IO.Path.GetDirectoryName(basePath);
                }
            }

            // Use default path as backup
            if (string.IsNullOrEmpty(basePath))
            {
                // Used when the steps above give nothing, including every non-application type.
                basePath = mSelectionDialogService.DefaultPath;
            }

            return basePath;
        }

        public override bool Validate()
        {
            // Old errors are cleared, and Location is trimmed and written back before the checks,
            // so validation and GetProjectFileName see the trimmed value.
            this.ClearErrors();
            Location = Location?.Trim();
            switch (NewProjectType)
            {
                case NewProjectType.NewProject:
                    return ValidateCreateProject();
                case NewProjectType.Application:
                    return ValidateCreateApplication();
                case NewProjectType.Wizard:
                    // Wizard pages reuse the single-mode checks: the project page validates the
                    // name and location, and the application page validates the template choice.
                    // An unknown type or stage fails.
                    switch (Stage)
                    {
                        case WizardStage.Project:
                            return ValidateCreateProject();
                        case WizardStage.Application:
                            return ValidateCreateApplication();
                        case WizardStage.LaunchRecorder:
                        case WizardStage.LaunchProject:
                            return ValidateLaunchScreen();
                        default:
                            return false;
                    }
                default:
                    return false;
            }
        }
    }
}
