/*
 * Drives a dialog that creates a project, adds an application item to an open workspace, or runs a
 * multi-stage quick-start wizard, depending on the NewProjectType chosen in InitializeDialog.
 * InitializeDialog must run first: it checks the argument array, derives a default Name and
 * Location, stores the template and sets titles, button texts and panel visibility for the chosen
 * mode. The left and right action commands move between WizardStage values or close the window,
 * and the right action calls Validate first, which dispatches on the type and the stage. On
 * success a ProjectWizardResult goes into Result and CloseWindow is set, after GetSelectedTemplate
 * has rewritten the item list of the shared Template in place.
 */
namespace Torrovio.Studio.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    using Core.Shared.Services;
    using Core.Shared.ViewModels;
    using Extensions;
    using Exports;
    using Models;
    using Torrovio.Shared;
    using Shared;
    using Workspace;
    using Workspace.Templates;

    /// <summary>
    /// Dialog view model that hands its outcome back through Result and receives its start-up
    /// arguments through InitializeDialog; validation errors are recorded against property names
    /// through the base class.
    /// </summary>
    public class NewProjectViewModel : ModelBindableBase, IDialogResultProvider<ProjectWizardResult>, IDialogInitializer
    {
        private readonly ISelectionDialogService mSelectionDialogService;
        private readonly IWorkspacePathService mWorkspacePathService;
        private readonly IFileNamingRulesService mFileNamingRulesService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IDIProvider mServiceProvider;

        private NewProjectType mNewProjectType;

        /// <summary>
        /// The invalid path and file-name characters are packed into strings so each validator can
        /// test a single character with string.Contains.
        /// </summary>
        private readonly string mInvalidPath = new string(Path.GetInvalidPathChars());
        private readonly string mInvalidFileName = new string(Path.GetInvalidFileNameChars());

        /// <summary>
        /// Backs CloseWindow; nothing in this class sets it back to false once it has been raised.
        /// </summary>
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

        private const string ADD_ACTION_TEXT = "Add";
        private const string CREATE_ACTION_TEXT = "Create";
        private const string CANCEL_ACTION_TEXT = "Cancel";
        private const string BACK_ACTION_TEXT = "Back";
        private const string NEXT_ACTION_TEXT = "Next";
        private const string LAUNCH_RECORDER_ACTION_TEXT = "Launch recorder";
        private const string LAUNCH_PROJECT_ACTION_TEXT = "Launch project";

        private const string LAUNCH_WITH_RECORDING = "Quick start will launch a recording session for application";
        private const string LAUNCH_WITHOUT_RECORDING = "Quick start will launch the project without recording";

        private const string INVALID_LOCATION = "Invalid location";
        private const string FILE_ALREADY_EXISTS = "File already exists";
        private const string DIRECTORY_ALREADY_EXISTS = "Directory already exists";

        /// <summary>
        /// Fills fixed sample values and assigns no services or commands, so none of the validation
        /// or command paths can run on an instance built this way.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public NewProjectViewModel()
        {
            this.Name = "Test";
            this.Location = "C:\\Path";
            this.NewProjectType = NewProjectType.NewProject;
            this.Stage = WizardStage.Project;
            this.LaunchRecordingMessage = LAUNCH_WITH_RECORDING;
        }

        /// <summary>
        /// Stores the injected services and binds each command to its execute method; the service
        /// provider is kept so GetBasePath can resolve the workspace service on demand.
        /// </summary>
        public NewProjectViewModel(IDIProvider serviceProvider, ICommandFactory commandFactory, ISelectionDialogService selectionDialogService, IWorkspacePathService worskpacePathService, IFileNamingRulesService fileNamingRulesService, IWorkspaceIndexService workspaceIndexService)
            : base(serviceProvider)
        {
            this.mSelectionDialogService = selectionDialogService;
            this.mWorkspacePathService = worskpacePathService;
            this.mFileNamingRulesService = fileNamingRulesService;
            this.mWorkspaceIndexService = workspaceIndexService;
            this.mServiceProvider = serviceProvider;

            this.TextChangedCommand = commandFactory.CreateCommand(this.TextChangedExecute);
            this.PathCommand = commandFactory.CreateCommand(this.PathExecute);
            this.LeftActionCommand = commandFactory.CreateCommand(this.LeftActionExecute);
            this.RightActionCommand = commandFactory.CreateCommand(this.RightActionExecute);
        }

        public ProjectWizardResult Result { get; set; }

        /// <summary>
        /// Expects an object array of two or three entries: a project-type TemplateModel, a
        /// NewProjectType given as the enum value or its name (Enum.TryParse works on ToString),
        /// and an optional string directory. For example, { template, "Wizard" } takes its
        /// directory from GetBasePath(Wizard), while { template, "Application", "C:\Work" } uses
        /// C:\Work as is. Any other shape throws ArgumentException before any property is set.
        /// </summary>
        public void InitializeDialog(object arguments = null)
        {
            if (!(arguments is object[] argumentArray) || argumentArray.Length < 2 || argumentArray.Length > 3)
            {
                throw new ArgumentException(string.Format("Expected argument of {0} type.", typeof(object[])));
            }

            TemplateModel template = argumentArray[0] as TemplateModel;
            if (template == null)
            {
                throw new ArgumentException(string.Format("Expected argument of {0} type.", typeof(TemplateModel)));
            }

            // Only Project and ProjectWizard templates are accepted; any other template type is
            // rejected by name.
            if (template.Type != TemplateType.Project && template.Type != TemplateType.ProjectWizard)
            {
                throw new ArgumentException("Expected project type template instead of '" + template.Name + "'.");
            }

            if (!Enum.TryParse(argumentArray[1]?.ToString(), out NewProjectType type))
            {
                throw new ArgumentException(string.Format("Expected argument of {0} type.", typeof(NewProjectType)));
            }

            // A third entry is optional, but when it is present it must be a string, since it
            // becomes Location directly.
            if (argumentArray.Length == 3 && !(argumentArray[2] is string))
            {
                throw new ArgumentException(string.Format("Expected argument of {0} type.", typeof(string)));
            }

            string directory = (argumentArray.Length == 3 ? argumentArray[2].ToString() : this.GetBasePath(type));

            // Application mode proposes a new file based on the main item's target name, and every
            // other mode proposes a new workspace based on the template's target name. Name keeps
            // only the file name of the returned path without its extension.
            string projectName = (type == NewProjectType.Application
                ? this.mWorkspacePathService.GetNewFilePath(directory, template.MainItem.TargetName)
                : this.mWorkspacePathService.GetNewWorkspacePath(directory, template.TargetName));

            this.Name = Path.GetFileNameWithoutExtension(projectName);
            this.Location = directory;
            this.NewProjectType = type;
            // Template has to be assigned before the switch, because InitializeWizard and
            // GetTemplateGroups both read its Items.
            this.Template = template;

            switch (this.NewProjectType)
            {
                case NewProjectType.NewProject:
                    this.InitializeNewProject();
                    break;

                case NewProjectType.Wizard:
                    this.InitializeWizard();
                    // Wizard and Application modes both need the template groups that the wizard
                    // panel lists; plain NewProject mode never builds them.
                    this.TemplateGroups = this.GetTemplateGroups();
                    break;

                case NewProjectType.Application:
                    this.InitializeWizardApplication();
                    this.TemplateGroups = this.GetTemplateGroups();
                    break;
            }
        }

        public ICommand TextChangedCommand { get; }

        public ICommand PathCommand { get; }

        public ICommand LeftActionCommand { get; }

        public ICommand RightActionCommand { get; }

        public IEnumerable<TemplateGroupModel> TemplateGroups
        {
            get => this.mTemplateGroups;
            set
            {
                this.mTemplateGroups = value;
                this.RaisePropertyChanged(nameof(this.TemplateGroups));
            }
        }

        /// <summary>
        /// When a group is selected and has no current item, its first item becomes the selection
        /// so SelectedTemplateObject has something to show. The setter reads the new value at once,
        /// so the value assigned must not be null.
        /// </summary>
        public TemplateGroupModel SelectedTemplateGroup
        {
            get => this.mSelectedTemplateGroup;
            set
            {
                this.mSelectedTemplateGroup = value;
                this.RaisePropertyChanged(nameof(this.SelectedTemplateGroup));

                if (this.mSelectedTemplateGroup.SelectedItemModel == null)
                {
                    this.mSelectedTemplateGroup.SelectedItemModel = this.mSelectedTemplateGroup.Items.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Derived from the selected group on every read; no change notification is raised for it
        /// separately.
        /// </summary>
        public TemplateObject SelectedTemplateObject => this.SelectedTemplateGroup?.SelectedTemplateObject;

        public bool CloseWindow
        {
            get => this.mCloseWindow;
            set
            {
                this.mCloseWindow = value;
                this.RaisePropertyChanged(nameof(this.CloseWindow));
            }
        }

        public string Name
        {
            get => this.mName;
            set
            {
                this.mName = value;
                this.RaisePropertyChanged(nameof(this.Name));
            }
        }

        public string AutomationName
        {
            get => this.mAutomationName;
            set
            {
                this.mAutomationName = value;
                this.RaisePropertyChanged(nameof(this.AutomationName));
            }
        }

        public string Location
        {
            get => this.mLocation;
            set
            {
                this.mLocation = value;
                this.RaisePropertyChanged(nameof(this.Location));
            }
        }

        public string Title
        {
            get => this.mTitle;
            set
            {
                this.mTitle = value;
                this.RaisePropertyChanged(nameof(this.Title));
            }
        }

        public string Description
        {
            get => this.mDescription;
            set
            {
                this.mDescription = value;
                this.RaisePropertyChanged(nameof(this.Description));
            }
        }

        public string LeftActionText
        {
            get => this.mLeftActionText;
            set
            {
                this.mLeftActionText = value;
                this.RaisePropertyChanged(nameof(this.LeftActionText));
            }
        }

        public string RightActionText
        {
            get => this.mRightActionText;
            set
            {
                this.mRightActionText = value;
                this.RaisePropertyChanged(nameof(this.RightActionText));
            }
        }

        public Visibility ProjectPanelVisibility
        {
            get => this.mProjectPanelVisibility;
            set
            {
                this.mProjectPanelVisibility = value;
                this.RaisePropertyChanged(nameof(this.ProjectPanelVisibility));
            }
        }

        public Visibility LauncherPanelVisibility
        {
            get => this.mLauncherPanelVisibility;
            set
            {
                this.mLauncherPanelVisibility = value;
                this.RaisePropertyChanged(nameof(this.LauncherPanelVisibility));
            }
        }

        public Visibility WizardPanelVisibility
        {
            get => this.mWizardPanelVisibility;
            set
            {
                this.mWizardPanelVisibility = value;
                this.RaisePropertyChanged(nameof(this.WizardPanelVisibility));
            }
        }

        public TemplateModel Template { get; set; }

        public NewProjectType NewProjectType
        {
            get => this.mNewProjectType;
            protected internal set
            {
                this.mNewProjectType = value;
                this.RaisePropertyChanged(nameof(this.NewProjectType));
            }
        }

        /// <summary>
        /// Setting a stage rewrites the description, both button texts and all three panel
        /// visibilities together, so exactly one panel is Visible afterwards. The two launch stages
        /// share a panel and differ only in the right button text and LaunchRecordingMessage. Stage
        /// itself is announced last, after the dependent properties are already consistent.
        /// </summary>
        public WizardStage Stage
        {
            get => this.mStage;
            set
            {
                this.mStage = value;

                switch (this.mStage)
                {
                    case WizardStage.Project:
                        this.Description = "New project";
                        this.LeftActionText = NewProjectViewModel.CANCEL_ACTION_TEXT;
                        this.RightActionText = NewProjectViewModel.NEXT_ACTION_TEXT;

                        this.ProjectPanelVisibility = Visibility.Visible;
                        this.WizardPanelVisibility = Visibility.Collapsed;
                        this.LauncherPanelVisibility = Visibility.Collapsed;
                        break;

                    case WizardStage.Application:
                        this.Description = "Set up application";
                        this.LeftActionText = NewProjectViewModel.BACK_ACTION_TEXT;
                        this.RightActionText = NewProjectViewModel.NEXT_ACTION_TEXT;

                        this.ProjectPanelVisibility = Visibility.Collapsed;
                        this.WizardPanelVisibility = Visibility.Visible;
                        this.LauncherPanelVisibility = Visibility.Collapsed;
                        break;

                    case WizardStage.LaunchRecorder:
                        this.Description = "Create automation";
                        this.LeftActionText = NewProjectViewModel.BACK_ACTION_TEXT;
                        this.RightActionText = NewProjectViewModel.LAUNCH_RECORDER_ACTION_TEXT;

                        this.ProjectPanelVisibility = Visibility.Collapsed;
                        this.WizardPanelVisibility = Visibility.Collapsed;
                        this.LauncherPanelVisibility = Visibility.Visible;

                        this.LaunchRecordingMessage = LAUNCH_WITH_RECORDING;
                        break;

                    case WizardStage.LaunchProject:
                        this.Description = "Create automation";
                        this.LeftActionText = NewProjectViewModel.BACK_ACTION_TEXT;
                        this.RightActionText = NewProjectViewModel.LAUNCH_PROJECT_ACTION_TEXT;

                        this.ProjectPanelVisibility = Visibility.Collapsed;
                        this.WizardPanelVisibility = Visibility.Collapsed;
                        this.LauncherPanelVisibility = Visibility.Visible;

                        this.LaunchRecordingMessage = LAUNCH_WITHOUT_RECORDING;
                        break;
                }

                this.RaisePropertyChanged(nameof(this.Stage));
            }
        }

        public string LaunchRecordingMessage
        {
            get => this.mLaunchRecordingMessage;
            set
            {
                this.mLaunchRecordingMessage = value;
                this.RaisePropertyChanged(nameof(this.LaunchRecordingMessage));
            }
        }

        /// <summary>
        /// Plain project creation sets neither Stage nor Description, so Stage keeps its default
        /// value. The right button reads "Create" here because this mode finishes in a single step.
        /// </summary>
        protected internal void InitializeNewProject()
        {
            this.Title = "Create new project";
            this.LeftActionText = NewProjectViewModel.CANCEL_ACTION_TEXT;
            this.RightActionText = NewProjectViewModel.CREATE_ACTION_TEXT;

            this.ProjectPanelVisibility = Visibility.Visible;
            this.WizardPanelVisibility = Visibility.Collapsed;
            this.LauncherPanelVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Order matters: the Stage setter first writes its own description and Back/Next texts,
        /// and the three lines after it overwrite them with Add mode's values. Title is left unset
        /// in this mode.
        /// </summary>
        protected internal void InitializeWizardApplication()
        {
            this.Stage = WizardStage.Application;
            this.Description = "Add new application";
            this.LeftActionText = NewProjectViewModel.CANCEL_ACTION_TEXT;
            this.RightActionText = NewProjectViewModel.ADD_ACTION_TEXT;
        }

        /// <summary>
        /// Starts the wizard on the Project stage. The default AutomationName comes from the first
        /// Automation item's target name with its extension removed, which GetSelectedTemplate
        /// later uses to rename that item.
        /// </summary>
        protected internal void InitializeWizard()
        {
            this.Title = "Quick start";
            this.Stage = WizardStage.Project;

            TemplateItemModel target = this.Template.Items.FirstOrDefault(i => i.Type == TemplateItemType.Automation);
            if (target != null)
            {
                this.AutomationName = Path.GetFileNameWithoutExtension(target.TargetName);
            }
        }

        /// <summary>
        /// Raises a change notice for the right action command whenever text is edited, so bindings
        /// listening to it are refreshed.
        /// </summary>
        protected internal void TextChangedExecute(object parameter)
        {
            this.RaisePropertyChanged(nameof(this.RightActionCommand));
        }

        /// <summary>
        /// An empty or null answer from the directory dialog leaves the current Location unchanged.
        /// </summary>
        protected internal void PathExecute(object parameter)
        {
            string directory = this.mSelectionDialogService.GetDirectory("Select new project location");

            if (!string.IsNullOrEmpty(directory))
            {
                this.Location = directory;
            }
        }

        /// <summary>
        /// Only meaningful after ValidateCreateProject has passed, since it trims Name without a
        /// null check.
        /// </summary>
        protected internal string GetProjectFileName()
        {
            string projectName = this.Name.Trim();

            // The name is trimmed and used as both the folder and the file name. For example,
            // Location "C:\Work" and Name " Demo " give "C:\Work\Demo\Demo.torrovioProject".
            return Path.Combine(this.Location, projectName, projectName + ".torrovioProject");
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure, which records a single error
        /// against Name or Location. Only when all of them pass does the base class validation run.
        /// </summary>
        protected internal bool ValidateCreateProject()
        {
            if (string.IsNullOrWhiteSpace(this.Name))
            {
                this.RaiseError(nameof(this.Name), "Field is empty");

                return false;
            }

            // Rejects invalid file-name characters, a trailing dot such as "Demo.", and any name
            // the naming-rules service refuses.
            if (this.Name.Any(c => this.mInvalidFileName.Contains(c)) || this.Name.EndsWith(".", StringComparison.OrdinalIgnoreCase) || !this.mFileNamingRulesService.IsValidName(this.Name))
            {
                this.RaiseError(nameof(this.Name), "Invalid name");
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.Location))
            {
                this.RaiseError(nameof(this.Location), "Field is empty");

                return false;
            }

            // Location is tested only for invalid path characters here; whether the directory
            // exists is not checked.
            if (this.Location.Any(c => this.mInvalidPath.Contains(c)))
            {
                this.RaiseError(nameof(this.Location), NewProjectViewModel.INVALID_LOCATION);

                return false;
            }

            // Both existence checks use the same trimmed path that the result will carry, so "
            // Demo " and "Demo" are treated alike.
            string projectFileName = this.GetProjectFileName();

            // The file sits inside the project folder, so when it exists this check is hit first
            // and the error is shown on Name rather than Location.
            if (File.Exists(projectFileName))
            {
                this.RaiseError(nameof(this.Name), NewProjectViewModel.FILE_ALREADY_EXISTS);

                return false;
            }

            // Any existing folder with the project's name is refused, even when it holds no
            // project file.
            if (Directory.Exists(Path.GetDirectoryName(projectFileName)))
            {
                this.RaiseError(nameof(this.Location), NewProjectViewModel.DIRECTORY_ALREADY_EXISTS);
                return false;
            }

            return base.Validate();
        }

        /// <summary>
        /// Checks the selected template object: its own IsValid result, the naming rules, and
        /// whether a file of that name already exists under Location.
        /// </summary>
        protected internal bool ValidateCreateApplication()
        {
            // In wizard mode, a valid selection whose object has a null Name passes at once,
            // without the naming, existence or base checks.
            if (this.NewProjectType == NewProjectType.Wizard && this.SelectedTemplateGroup != null && this.SelectedTemplateGroup.IsSelectedTemplateValid && this.SelectedTemplateObject.Name == null)
            {
                return true;
            }

            // Having no selected template object fails quietly, with no error recorded.
            if (this.SelectedTemplateObject == null)
            {
                return false;
            }
            else if (!this.SelectedTemplateObject.IsValid(out string templateObjectPath, out string errorMessage))
            {
                this.RaiseError(templateObjectPath, errorMessage);
                return false;
            }

            if (!this.mFileNamingRulesService.IsValidName(this.SelectedTemplateObject.Name))
            {
                this.RaiseError(this.SelectedTemplateObject.GetNamePropertyDescription(), "Invalid name");
                return false;
            }

            // The existence check combines Location with the trimmed object name before asking the
            // workspace index.
            if (this.mWorkspaceIndexService.FileNameExists(Path.Combine(this.Location, this.SelectedTemplateObject.Name.Trim()), false))
            {
                this.RaiseError(this.SelectedTemplateObject.GetNamePropertyDescription(), NewProjectViewModel.FILE_ALREADY_EXISTS);

                return false;
            }

            return base.Validate();
        }

        /// <summary>
        /// Applies to both launch stages. Reached only after Application-stage validation has
        /// passed, which is why SelectedTemplateObject is read here without a null check.
        /// </summary>
        protected internal bool ValidateLaunchScreen()
        {
            if (string.IsNullOrWhiteSpace(this.AutomationName))
            {
                this.RaiseError(nameof(this.AutomationName), "Field is empty");

                return false;
            }

            if (this.AutomationName.Any(c => this.mInvalidFileName.Contains(c)) || !this.mFileNamingRulesService.IsValidName(this.AutomationName))
            {
                this.RaiseError(nameof(this.AutomationName), "Invalid name");
                return false;
            }

            // The automation may not share the application's name in any letter case; "Login"
            // against "login" is rejected.
            if (string.Equals(this.SelectedTemplateObject.Name, this.AutomationName, StringComparison.OrdinalIgnoreCase))
            {
                this.RaiseError(nameof(this.AutomationName), "Invalid name");
                return false;
            }

            return base.Validate();
        }

        /// <summary>
        /// Errors are cleared before any move, so messages from the current stage do not remain
        /// visible on the one shown next. Going back never validates.
        /// </summary>
        protected internal void LeftActionExecute(object parameter)
        {
            this.ClearErrors();

            switch (this.NewProjectType)
            {
                case NewProjectType.NewProject:
                case NewProjectType.Application:
                    this.CloseWindow = true;
                    break;

                // Back steps in the wizard: Application returns to Project, and either launch
                // stage returns to Application; on the Project stage this button cancels.
                case NewProjectType.Wizard:

                    switch (this.Stage)
                    {
                        case WizardStage.Project:
                            this.CloseWindow = true;
                            break;

                        case WizardStage.Application:
                            this.Stage = WizardStage.Project;
                            break;

                        case WizardStage.LaunchRecorder:
                        case WizardStage.LaunchProject:
                            this.Stage = WizardStage.Application;
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Nothing happens unless Validate accepts the current mode and stage, so every result
        /// below is built only from validated input.
        /// </summary>
        protected internal void RightActionExecute(object parameter)
        {
            if (!this.Validate())
            {
                return;
            }

            switch (this.NewProjectType)
            {
                case NewProjectType.NewProject:
                    this.Result = new ProjectWizardResult() { FileName = this.GetProjectFileName(), Model = this.Template };
                    this.CloseWindow = true;
                    return;

                case NewProjectType.Application:

                    // The chosen item replaces all of the template's items, and the template is
                    // retyped as File. FileName here holds the target directory, not a file path.
                    TemplateModel template = this.GetSelectedTemplate();
                    template.Type = TemplateType.File;
                    this.Result = new ProjectWizardResult() { FileName = this.Location, Model = template };
                    this.CloseWindow = true;
                    break;

                case NewProjectType.Wizard:

                    switch (this.Stage)
                    {
                        case WizardStage.Project:
                            this.Stage = WizardStage.Application;
                            break;

                        case WizardStage.Application:
                            // A TextAdapter group goes to the launch-without-recording stage;
                            // every other wizard type goes to the recorder stage.
                            this.Stage = this.SelectedTemplateGroup.WizardType == TemplateWizardType.TextAdapter ? WizardStage.LaunchProject : WizardStage.LaunchRecorder;
                            break;

                        // The wizard's final step builds the result from the same project path as
                        // plain creation, combined with the template rewritten by
                        // GetSelectedTemplate.
                        case WizardStage.LaunchRecorder:
                            this.Result = new ProjectWizardResult() { FileName = this.GetProjectFileName(), Model = this.GetSelectedTemplate() };
                            this.CloseWindow = true;
                            break;

                        case WizardStage.LaunchProject:
                            // Only this branch sets LaunchRecording explicitly, to false.
                            this.Result = new ProjectWizardResult() { FileName = this.GetProjectFileName(), Model = this.GetSelectedTemplate(), LaunchRecording = false };
                            this.CloseWindow = true;
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Changes the shared Template in place and returns the same instance. Application mode
        /// drops every item; other modes drop only items tied to a wizard type and keep the common
        /// ones. The group's selected item is then added.
        /// </summary>
        protected internal TemplateModel GetSelectedTemplate()
        {
            if (this.NewProjectType == NewProjectType.Application)
            {
                this.Template.Items.Clear();
            }
            else
            {
                this.Template.Items.RemoveAll(i => i.WizardType != TemplateWizardType.None);
            }

            this.Template.Items.Add(this.SelectedTemplateGroup.SelectedItemModel);

            // The automation item is renamed to AutomationName while keeping its old extension;
            // for example, target "Main.flow" with AutomationName "Login" becomes "Login.flow".
            TemplateItemModel target = this.Template.Items.FirstOrDefault(i => i.Type == TemplateItemType.Automation);
            if (target != null)
            {
                target.TargetName = this.AutomationName + Path.GetExtension(target.TargetName);
            }

            // For each adapter item, a non-empty parameter called "name" (matched in any case)
            // sets its target name, again keeping the old extension; an adapter without one keeps
            // its name.
            IEnumerable<TemplateItemModel> adapters = this.Template.Items.Where(i => i.Type == TemplateItemType.Adapter);
            if (adapters != null)
            {
                foreach (TemplateItemModel adapterItem in adapters)
                {
                    TemplateParameter parameter = adapterItem.Parameters.FirstOrDefault(p => p.Name.Equals("name", StringComparison.OrdinalIgnoreCase));
                    if (parameter != null && !string.IsNullOrEmpty(parameter.Value))
                    {
                        adapterItem.TargetName = parameter.Value + Path.GetExtension(adapterItem.TargetName);
                    }
                }
            }

            return this.Template;
        }

        /// <summary>
        /// Groups the wizard-typed items by WizardType into a dictionary at call time. The final
        /// Select is deferred, so each enumeration of the returned sequence creates new
        /// TemplateGroupModel objects over the same item lists.
        /// </summary>
        protected internal IEnumerable<TemplateGroupModel> GetTemplateGroups()
        {
            return this.Template.Items.FindAll(i => i.WizardType != TemplateWizardType.None).GroupBy(u => u.WizardType).ToDictionary(g => g.Key, g => g.ToList()).Select(i => new TemplateGroupModel() { WizardType = i.Key, Items = i.Value });
        }

        /// <summary>
        /// Only Application mode looks at the workspace: first the selected path, then the folder
        /// of the workspace file. If the path is not an existing directory it is taken as a file
        /// and its parent is used, so "C:\Work\App\flow.x" gives "C:\Work\App". Any mode that still
        /// has no directory falls back to the dialog service's default path.
        /// </summary>
        protected internal string GetBasePath(NewProjectType projectType)
        {
            string directory = null;

            if (projectType == NewProjectType.Application)
            {
                IWorkspaceService workspaceService = this.mServiceProvider.GetInstance<IWorkspaceService>();
                directory = workspaceService.SelectedPath;

                if (string.IsNullOrEmpty(directory))
                {
                    directory = Path.GetDirectoryName(workspaceService.WorkspaceFile);
                }

                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    directory = Path.GetDirectoryName(directory);
                }
            }

            if (string.IsNullOrEmpty(directory))
            {
                directory = this.mSelectionDialogService.DefaultPath;
            }

            return directory;
        }

        /// <summary>
        /// Clears old errors and writes a trimmed Location back, raising its change notice, before
        /// dispatching on mode and stage. Name is not trimmed here; only GetProjectFileName trims
        /// it. A mode or stage not listed returns false, which makes the right action do nothing.
        /// </summary>
        public override bool Validate()
        {
            this.ClearErrors();
            this.Location = this.Location?.Trim();

            switch (this.NewProjectType)
            {
                case NewProjectType.NewProject:
                    return this.ValidateCreateProject();

                case NewProjectType.Application:
                    return this.ValidateCreateApplication();

                case NewProjectType.Wizard:

                    switch (this.Stage)
                    {
                        case WizardStage.Project:
                            return this.ValidateCreateProject();

                        case WizardStage.Application:
                            return this.ValidateCreateApplication();

                        case WizardStage.LaunchRecorder:
                        case WizardStage.LaunchProject:
                            return this.ValidateLaunchScreen();
                    }

                    break;
            }

            return false;
        }
    }
}
