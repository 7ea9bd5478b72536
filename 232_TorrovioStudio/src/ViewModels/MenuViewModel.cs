/*
 * Drives an application's main menu by exposing visibility flags, menu captions and ICommand
 * objects for a view to bind to, and hands each command to an injected service. The
 * dependency-injection constructor subscribes the instance to workspace, designer, startup and
 * selection notifications, and also listens for debugger state and window state changes. Each
 * notification updates backing fields and raises PropertyChanged for the computed properties that
 * depend on them. UpdateCommands then calls RefreshCommands on the command manager service. Many
 * can-execute checks share IsWorkspaceManagementState, and the debugger-based visibility and
 * caption properties treat a null debugger service the same as the Inactive state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.Utils;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Core.UI.Windows;
using Torrovio.Shared;
using Torrovio.Shared.Logging;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Models;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.UI.Utils;
using Torrovio.Studio.UI.ViewModels;
using Torrovio.Studio.UI.Windows;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.ViewModels
{
    /// <summary>
    /// One instance receives callbacks through four event interfaces, and it gets them only after
    /// the dependency-injection constructor has subscribed it. RaisePropertyChanged comes from
    /// BindableBase and is the only way the view learns about changes to computed properties.
    /// </summary>
    public class MenuViewModel : BindableBase, IWorkspaceEvents, IDesignerEvents, IStartupEvents, IWorkspaceSelectionEvents
    {
        /// <summary>
        /// This parameterless constructor sets visibilities and fixed placeholder captions but
        /// assigns no service field. Any member that dereferences a service without a null check
        /// will throw on an instance built this way.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public MenuViewModel()
        {
            // These assignments go through the property setters, which skip notification when the
            // value is unchanged, so only real changes raise PropertyChanged.
            this.DesignerVisibility = Visibility.Visible;
            WorkspaceVisibility = Visibility.Visible;
            NoWorkspaceVisibility = Visibility.Collapsed;

            this.SaveDesignerFileName = "Save test";
            this.SaveTemplateFileName = "Save test as template";
            this.CloseDesignerFileName = "Close test";
        }

        /// <summary>
        /// Every service field is assigned once, by the dependency-injection constructor, and never
        /// replaced afterwards.
        /// </summary>
        private readonly IWorkspaceService mWorkspaceService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IDesignerService mDesignerService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IDeploymentService mDeploymentService;
        private readonly IDebuggerToolsDisplayService mDebuggerToolsDisplayService;
        private readonly IDialogService mDialogService;
        private readonly IMessageService mMessageService;
        private readonly IStateChangeService mStateChangeService;
        private readonly IWindowManagementService mWindowManagementService;
        private readonly IWorkspaceItemCreator mWorkspaceItemCreator;
        private readonly IWorkspaceCreatorDialog mWorkspaceCreatorDialog;
        private readonly IProjectInformationService mProjectInformationService;
        private readonly IBreakpointsManagerService mBreakpointsManagerService;
        private readonly ICapabilitiesService mCapabilitiesService;
        private readonly IProjectAnalysisService mProjectAnalysisService;
        private readonly IApplicationShortcutsService mApplicationShortcutsService;
        private readonly ILegacyUpgradeService mLegacyUpgradeService;
        private readonly ITemplateService mTemplateService;
        private readonly IThemeService mThemeService;
        private readonly IPasswordManagerDialogService mPasswordManagerDialogService;
        private readonly IWorkspaceUnitTestsService mWorkspaceUnitTestsService;
        private readonly IWorkspaceContainerService mWorkspaceContainerService;
        private readonly IProcessService mProcessService;
        private readonly IWorkspaceItemService mWorkspaceItemService;
        private readonly ICommandManagerService mCommandManagerService;
        private readonly IWorkspaceSampleService mWorkspaceSampleService;
        private readonly IRecordingImportService mRecordingImportService;
        private readonly IAutopilotService mAutopilotService;
        private readonly IAICallTrackerService mAICallTrackerService;
        private readonly IApplicationInformation mApplicationInformation;
        private readonly ITemplateEditorService mTemplateEditorService;
        private readonly ITemplateEditorDialogService mTemplateEditorDialogService;

        /// <summary>
        /// This field is left at the Visibility default, which is Visible. On the
        /// dependency-injection path, the no-workspace section therefore shows and the workspace
        /// section (initialised Collapsed below) hides until a workspace event arrives.
        /// </summary>
        private Visibility mNoWorkspaceVisibility;
        /// <summary>
        /// The extension of shared designer files, read once at construction. It is compared
        /// case-insensitively with the result of Path.GetExtension, which includes the leading dot,
        /// so a value without a dot never matches.
        /// </summary>
        private readonly string mGlobalsExtension;
        /// <summary>
        /// The extension of environment override files, read once at construction and compared the
        /// same way as the shared designer extension.
        /// </summary>
        private readonly string mEnvironmentExtension;
        /// <summary>
        /// OthersVisibility computes this cached value on its first read and then sets the flag
        /// below so the value is never recomputed.
        /// </summary>
        private Visibility mOthersVisibility;
        private bool mOthersVisibilityInitialized;
        /// <summary>
        /// This stays null until LoadSampleProjectsExecute builds the list, so a binding to
        /// SampleProjects sees no items before then.
        /// </summary>
        private SortedObservableCollection<MenuItemModel> mSampleProjects;

        private Visibility mDesignerVisibility = Visibility.Collapsed;
        private Visibility mWorkspaceVisibility = Visibility.Collapsed;

        /// <summary>
        /// The three caption fields hold full menu headers such as "Save X", not bare file names;
        /// UpdateDesigner builds them and NotifyActiveDesignerChanged empties them.
        /// </summary>
        private string mSaveDesignerFileName = string.Empty;
        private string mSaveTemplateFileName = string.Empty;

        private string mCloseDesignerFileName = string.Empty;

        /// <summary>
        ///   Creates new instance of class <see cref = "MenuViewModel" />.
        /// </summary>
        /// <param name = "serviceProvider">The service provider instance to create new instance.</param>
        public MenuViewModel(
            IDIProvider serviceProvider,
            ICommandFactory commandFactory,
            IWorkspaceService workspaceService,
            IWorkspaceIndexService workspaceIndexService,
            IDesignerService designerService,
            IDeploymentService deploymentService,
            IDebuggerToolsDisplayService debuggerToolsDisplayService,
            IDialogService dialogService,
            IStateChangeService stateChangeService,
            IMessageService messageService,
            IWindowManagementService windowManagementService,
            IWorkspaceItemCreator workspaceItemCreator,
            IWorkspaceCreatorDialog workspaceCreatorDialog,
            IDebuggerService debuggerService,
            ISubscriberService<IStartupEvents> subscription,
            IProjectInformationService projectInformationService,
            IWindowStateMonitor windowStateMonitor,
            IDesignerIndexService designerIndexService,
            IBreakpointsManagerService breakpointsManagerService,
            ICapabilitiesService capabilitiesService,
            ISubscriberService<IWorkspaceSelectionEvents> selectionEventSubscription,
            IProjectAnalysisService projectAnalysisService,
            IApplicationShortcutsService applicationShortcutsService,
            ILegacyUpgradeService legacyUpgradeService,
            ITemplateService templateService,
            IThemeService themeService,
            IPasswordManagerDialogService passwordManagerDialogService,
            IWorkspaceUnitTestsService workspaceUnitTestsService,
            IWorkspaceContainerService workspaceContainerService,
            IProcessService processService,
            IWorkspaceItemService workspaceItemService,
            ICommandManagerService commandManagerService,
            IWorkspaceSampleService workspaceSampleService,
            IRecordingImportService recordingImportService,
            IAutopilotService autopilotService,
            IAICallTrackerService aiCallTrackerService,
            IApplicationInformation applicationInformation,
            ITemplateEditorService templateEditorService,
            ITemplateEditorDialogService templateEditorDialogService)
            : base(serviceProvider)
        {
            // The debugger service and window state monitor go into properties rather than fields,
            // because other members and the view reach them through those properties.
            mWorkspaceService = workspaceService;
            mWorkspaceIndexService = workspaceIndexService;
            mDesignerService = designerService;
            mDesignerIndexService = designerIndexService;
            mDeploymentService = deploymentService;
            mDebuggerToolsDisplayService = debuggerToolsDisplayService;
            mDialogService = dialogService;
            mMessageService = messageService;
            mStateChangeService = stateChangeService;
            mWindowManagementService = windowManagementService;
            mWorkspaceItemCreator = workspaceItemCreator;
            mWorkspaceCreatorDialog = workspaceCreatorDialog;
            mProjectInformationService = projectInformationService;
            mBreakpointsManagerService = breakpointsManagerService;
            mCapabilitiesService = capabilitiesService;
            DebuggerService = debuggerService;
            WindowStateMonitor = windowStateMonitor;
            mProjectAnalysisService = projectAnalysisService;
            mApplicationShortcutsService = applicationShortcutsService;
            mLegacyUpgradeService = legacyUpgradeService;
            mTemplateService = templateService;
            mThemeService = themeService;
            mPasswordManagerDialogService = passwordManagerDialogService;
            mWorkspaceUnitTestsService = workspaceUnitTestsService;
            mWorkspaceContainerService = workspaceContainerService;
            mProcessService = processService;
            mWorkspaceItemService = workspaceItemService;
            mCommandManagerService = commandManagerService;
            mWorkspaceSampleService = workspaceSampleService;
            mRecordingImportService = recordingImportService;
            mAutopilotService = autopilotService;
            mAICallTrackerService = aiCallTrackerService;
            mApplicationInformation = applicationInformation;
            mTemplateEditorService = templateEditorService;
            mTemplateEditorDialogService = templateEditorDialogService;


            // Each command pairs an execute method with an optional can-execute method defined
            // below. Commands created with only an execute method, such as close designer, help
            // and about, get no can-execute check from this class.
            this.OpenWorkspaceCommand = commandFactory.CreateCommand(OpenWorkspaceExecute, OpenWorkspaceCanExecute);
            this.CreateNewProjectCommand = commandFactory.CreateCommand(CreateNewProjectExecute, CreateNewProjectCanExecute);
            this.RenameWorkspaceCommand = commandFactory.CreateCommand(RenameWorkspaceExecute, RenameWorkspaceCanExecute);
            this.UpgradeLegacyProjectCommand = commandFactory.CreateCommand(UpgradeLegacyProjectExecute, UpgradeLegacyProjectCanExecute);
            this.QuickStartCommand = commandFactory.CreateCommand(QuickStartExecute, QuickStartCanExecute);
            this.SaveDesignerCommand = commandFactory.CreateCommand(this.SaveDesignerExecute, this.SaveDesignerCanExecute);
            this.SaveTemplateCommand = commandFactory.CreateCommand(this.SaveTemplateExecute, this.SaveTemplateCanExecute);
            this.CloseDesignerCommand = commandFactory.CreateCommand(this.CloseDesignerExecute);
            this.DeployProjectCommand = commandFactory.CreateCommand(this.DeployProjectExecute, this.DeployProjectCanExecute);
            this.DebuggerViewCommand = commandFactory.CreateCommand(this.DebuggerViewExecute, DebuggerViewCanExecute);
            this.NativeControlExplorerCommand = commandFactory.CreateCommand(this.NativeControlExplorerExecute, this.NativeControlExplorerCanExecute);
            this.HelpCommand = commandFactory.CreateCommand(this.HelpExecute);
            this.CollaborationCenterCommand = commandFactory.CreateCommand(this.CollaborationCenterExecute);
            this.AskQuestionCommand = commandFactory.CreateCommand(this.AskQuestionExecute);
            this.WhatsNewCommand = commandFactory.CreateCommand(this.WhatsNewExecute);
            this.RpaHomeCommand = commandFactory.CreateCommand(this.RpaHomeExecute);
            this.AutopilotCommand = commandFactory.CreateCommand(this.AutopilotExecute);
            this.AboutCommand = commandFactory.CreateCommand(this.AboutExecute);
            this.AddItemCommand = commandFactory.CreateCommand(this.AddItemExecute, AddItemCanExecute);
            this.UnloadedCommand = commandFactory.CreateCommand(this.UnloadExecute);
            this.RunContinueCommand = commandFactory.CreateCommand(RunContinueExecute, RunContinueCanExecute);
            this.RunWithoutDebuggerCommand = commandFactory.CreateCommand(RunWithoutDebuggerExecute, RunWithoutDebuggerCanExecute);
            this.TestAutomationCommand = commandFactory.CreateCommand(TestAutomationExecute, TestAutomationCanExecute);
            // The without-debugger test command reuses TestAutomationCanExecute, so both test
            // commands are enabled under exactly the same conditions.
            this.TestAutomationWithoutDebuggerCommand = commandFactory.CreateCommand(TestAutomationWithoutDebuggerExecute, TestAutomationCanExecute);
            this.StepIntoCommand = commandFactory.CreateCommand(this.StepIntoExecute, StepIntoCanExecute);
            this.StepOutCommand = commandFactory.CreateCommand(this.StepOutExecute, StepOutCanExecute);
            this.StepOverCommand = commandFactory.CreateCommand(this.StepOverExecute, this.StepOverCanExecute);
            this.StepBackCommand = commandFactory.CreateCommand(this.StepBackExecute, this.StepBackCanExecute);
            this.DeleteAllBreakPointsCommand = commandFactory.CreateCommand(this.DeleteAllBreakPointsExecute);
            this.DisableAllBreakPointsCommand = commandFactory.CreateCommand(this.DisableAllBreakPointsExecute);
            this.StopCommand = commandFactory.CreateCommand(this.StopExecute, StopCanExecute);
            this.OptionsCommand = commandFactory.CreateCommand(this.OptionsExecute);
            this.ShortcutCommand = commandFactory.CreateCommand(this.ShortcutExecute);
            this.AnalyzeCommand = commandFactory.CreateCommand(this.AnalyzeExecute, AnalyzeCanExecute);
            this.ChangeThemeCommand = commandFactory.CreateCommand(this.ChangeThemeExecute);
            this.PasswordManagerCommand = commandFactory.CreateCommand(PasswordManagerExecute);
            this.TestExplorerCommand = commandFactory.CreateCommand(this.TestExplorerExecute);
            this.TaskModelerCommand = commandFactory.CreateCommand(this.TaskModelerExecute);
            this.LoadSampleProjectsCommand = commandFactory.CreateCommand(this.LoadSampleProjectsExecute);
            this.CopyToProjectFolderCommand = commandFactory.CreateCommand(this.CopyToProjectFolderExecute);
            // This command has a can-execute check, but AICallTrackerVisibility is always
            // Collapsed, so the bound menu entry stays hidden regardless.
            this.AICallTrackerCommand = commandFactory.CreateCommand(this.AICallTrackerExecute, this.AICallTrackerCanExecute);
            this.ImportTaskModelCommand = commandFactory.CreateCommand(this.ImportTaskModelExecute);
            this.OpenSelectTemplateDialogCommand = commandFactory.CreateCommand(this.OpenSelectTemplateDialogExecute);

            // Both extensions are read once here. The file-added handler and the availability
            // scans compare against these stored values rather than asking the capabilities
            // service again.
            this.mGlobalsExtension = mCapabilitiesService.GetSharedDesignerExtension();
            this.mEnvironmentExtension = mCapabilitiesService.GetEnvironmentExtension();

            // Only the workspace service is null-checked before subscribing. The designer service
            // and the two subscriber services are dereferenced directly.
            if (mWorkspaceService != null)
            {
                mWorkspaceService.Subscription.SubscribeEvents(this);
            }

            mDesignerService.Subscription.SubscribeEvents(this);
            subscription.SubscribeEvents(this);
            selectionEventSubscription.SubscribeEvents(this);

            // Initialize runs before the handler is attached. UnloadExecute later detaches the
            // same handler, so the view's unload must go through UnloadedCommand to stop these
            // callbacks.
            this.WindowStateMonitor.Initialize();
            this.WindowStateMonitor.WindowStateChanged += OnWindowStateChanged;

            // The state-change handler is attached only when a debugger service exists. Every
            // debugger-based property below also handles a null service.
            if (this.DebuggerService != null)
            {
                this.DebuggerService.StateChanged += DebuggerService_StateChanged;
            }
        }

        /// <summary>
        /// The addresses below are handed to the process service by OpenUrl, one per help-related
        /// command.
        /// </summary>
        protected internal const string STUDIO_RUNTIME_HELP_URL = @"https://docs.vendor.example/robotic-automation/help.html";
        protected internal const string COLLABORATION_CENTER_URL = @"https://support.vendor.example/";
        protected internal const string ASK_QUESTION_URL = @"https://support.vendor.example/node/add/question?horprd=PrdVer1550&platcap=PlatCap11";
        protected internal const string WHATS_NEW_URL = @"https://docs.vendor.example/robotic-automation/release-build-notes/new-updated-features.html";
        protected internal const string RPA_HOME_URL = @"https://community.vendor.example/knowledgebase/products/robotic-process-automation";
        /// <summary>
        /// This is the header of the single submenu entry attached to every sample project item by
        /// LoadSampleProjectsExecute.
        /// </summary>
        protected internal const string COPY_TO_PROJECT_FOLDER_HEADER = "Copy to project folder";
        /// <summary>
        /// This relative path is joined to the application path in TaskModelerExecute.
        /// </summary>
        private const string TASK_MODELER_EXE_NAME = @"TaskModeler\Torrovio.TaskModeler.exe";

        /// <summary>
        /// Like every settable property here, the setter raises PropertyChanged only when the value
        /// actually changes, so setting the same value repeatedly costs nothing.
        /// </summary>
        public Visibility DesignerVisibility
        {
            get
            {
                return this.mDesignerVisibility;
            }
            set
            {
                if (this.mDesignerVisibility == value) return;

                this.mDesignerVisibility = value;
                RaisePropertyChanged(nameof(DesignerVisibility));
            }
        }

        public string SaveDesignerFileName
        {
            get
            {
                return this.mSaveDesignerFileName;
            }
            set
            {
                if (this.mSaveDesignerFileName == value) return;

                this.mSaveDesignerFileName = value;
                RaisePropertyChanged(nameof(SaveDesignerFileName));
            }
        }

        public string SaveTemplateFileName
        {
            get
            {
                return mSaveTemplateFileName;
            }
            set
            {
                if (mSaveTemplateFileName == value) return;

                mSaveTemplateFileName = value;
                RaisePropertyChanged(nameof(SaveTemplateFileName));
            }
        }

        public Visibility WorkspaceVisibility
        {
            get
            {
                return mWorkspaceVisibility;
            }
            set
            {
                if (mWorkspaceVisibility == value) return;

                mWorkspaceVisibility = value;
                RaisePropertyChanged(nameof(WorkspaceVisibility));
            }
        }

        public Visibility NoWorkspaceVisibility
        {
            get
            {
                return mNoWorkspaceVisibility;
            }
            set
            {
                if (mNoWorkspaceVisibility == value) return;

                mNoWorkspaceVisibility = value;
                RaisePropertyChanged(nameof(NoWorkspaceVisibility));
            }
        }

        /// <summary>
        /// This mirrors WorkspaceVisibility but has no setter of its own. The WorkspaceVisibility
        /// setter does not raise this name; UpdateCommands raises it, so the view sees the change
        /// only after UpdateCommands runs.
        /// </summary>
        public Visibility EditVisibility
        {
            get
            {
                return WorkspaceVisibility;
            }
        }

        /// <summary>
        /// The folder of the open workspace: NotifyWorkspaceOpening sets it from the workspace path
        /// and NotifyWorkspaceClosed sets it to null.
        /// </summary>
        protected internal string WorkspaceDirectory { get; set; }

        public string CloseDesignerFileName
        {
            get
            {
                return this.mCloseDesignerFileName;
            }
            set
            {
                if (this.mCloseDesignerFileName == value) return;

                this.mCloseDesignerFileName = value;
                RaisePropertyChanged(nameof(CloseDesignerFileName));
            }
        }


        /// <summary>
        /// This is hidden only when the shell state is NoWorkspace. With no state-change service,
        /// or in any other state, it is Visible. The other "Add" visibilities build on it.
        /// </summary>
        public Visibility AddVisibility
        {
            get
            {
                if (mStateChangeService != null && mStateChangeService.State == ShellState.NoWorkspace)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Theme switching is offered only while nothing is being debugged: with a null service or
        /// the Inactive state it is Visible, and in any other state it is Collapsed.
        /// </summary>
        public Visibility ThemeVisibility
        {
            get
            {
                if (this.DebuggerService == null || this.DebuggerService.State == DebuggerState.Inactive)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        protected internal IDebuggerService DebuggerService { get; set; }

        public IWindowStateMonitor WindowStateMonitor { get; }

        /// <summary>
        /// The item creator is asked whether an automation item can be added into the current
        /// container without adding a system folder. NotifyWorkspaceSelectionChanged re-raises
        /// this, so the answer follows the selection.
        /// </summary>
        public Visibility AddApplicationMethodVisibility
        {
            get
            {
                return this.mWorkspaceItemCreator.CanAddWorkspaceItem(AddType.Automation,
                                                                      AddToContainerType.Add,
                                                                      AddToSystemFolderType.DoNotAdd)
                ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This is the same check as the automation entry, but for a WinForm item.
        /// </summary>
        public Visibility AddApplicationWinFormVisibility
        {
            get
            {
                return this.mWorkspaceItemCreator.CanAddWorkspaceItem(AddType.WinForm,
                                                                      AddToContainerType.Add,
                                                                      AddToSystemFolderType.DoNotAdd)
                ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This is Visible if at least one of the two container entries is Visible; for example,
        /// method allowed and form not allowed still shows the group.
        /// </summary>
        public Visibility AddContainerItemsVisibility
        {
            get
            {
                return AddApplicationMethodVisibility == Visibility.Visible ||
                       AddApplicationWinFormVisibility == Visibility.Visible
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Set by UpdateGlobalContainerAvailability. It is recomputed only when a workspace is
        /// opening and when a file with the shared designer extension is added, so it keeps its
        /// last value otherwise.
        /// </summary>
        protected internal bool GlobalContainerAvailable { get; set; } = false;

        /// <summary>
        /// Set by UpdateEnvironmentOverridesAvailability on the same two occasions, using the
        /// environment extension.
        /// </summary>
        protected internal bool EnvironmentOverridesAvailable { get; set; } = false;

        /// <summary>
        /// The entry that adds a shared container is offered only while no such file exists. For
        /// example, in an open workspace with no shared designer file it is Visible; once one is
        /// indexed and the flag is recomputed it is Collapsed.
        /// </summary>
        public Visibility AddContainerVisibility
        {
            get
            {
                return AddVisibility == Visibility.Visible && !this.GlobalContainerAvailable
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This works like AddContainerVisibility but for environment override files: it is hidden
        /// once one exists in the index.
        /// </summary>
        public Visibility AddEnvironmentOverridesVisibility
        {
            get
            {
                return AddVisibility == Visibility.Visible && !this.EnvironmentOverridesAvailable
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The same menu item starts a run when the debugger is Inactive or absent and resumes it
        /// otherwise, matching the two branches of RunContinueExecute.
        /// </summary>
        public string RunContinueText
        {
            get
            {
                if (this.DebuggerService == null || this.DebuggerService.State == DebuggerState.Inactive)
                {
                    return "Run all";
                }
                else
                {
                    return "Continue";
                }
            }
        }

        public Visibility RunAllWithoutDebuggerVisibility
        {
            get
            {
                if (this.DebuggerService == null || this.DebuggerService.State == DebuggerState.Inactive)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility TestAutomationVisibility
        {
            get
            {
                if (this.DebuggerService == null || this.DebuggerService.State == DebuggerState.Inactive)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// This is the inverse of the other debugger-based visibilities: Visible only when a
        /// debugger service exists and is in any state other than Inactive. StopCanExecute uses it
        /// directly.
        /// </summary>
        public Visibility StopVisibility
        {
            get
            {
                if (this.DebuggerService != null && this.DebuggerService.State != DebuggerState.Inactive)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility TestExplorerVisibility
        {
            get
            {
                return WorkspaceVisibility;
            }
        }

        /// <summary>
        /// This is computed on first read and cached, so templates added or removed later do not
        /// change it. With no template service it is Visible; with one, zero templates of any type
        /// gives Collapsed and one or more gives Visible.
        /// </summary>
        public Visibility OthersVisibility
        {
            get
            {
                if (!mOthersVisibilityInitialized)
                {
                    if ((mTemplateService == null || mTemplateService.GetWorkspaceTemplates(TemplateType.Any).Count() > 0))
                    {
                        mOthersVisibility = Visibility.Visible;
                    }
                    else
                    {
                        mOthersVisibility = Visibility.Collapsed;
                    }
                    mOthersVisibilityInitialized = true;
                }
                return mOthersVisibility;
            }
        }

        /// <summary>
        /// The shortcut service is asked on every read, and this class never raises a change for
        /// this property.
        /// </summary>
        public bool RobotManagerIsEnabled
        {
            get
            {
                return mApplicationShortcutsService.IsShortcutAvailable(ApplicationShortcut.RobotManager);
            }
        }

        /// <summary>
        /// This class raises a change for this property only in NotifyLoaded. ChangeThemeExecute
        /// switches the theme without raising it here.
        /// </summary>
        public ThemeType CurrentTheme
        {
            get
            {
                return mThemeService.CurrentTheme;
            }
        }

        /// <summary>
        /// The result is null when nothing is selected or the selected path is empty or whitespace.
        /// Otherwise " _method" is appended to GetLastWord applied to the container label; in a WPF
        /// menu header the underscore marks the next letter as the access key.
        /// </summary>
        public string ApplicationMethodText
        {
            get
            {
                if (String.IsNullOrWhiteSpace(mWorkspaceService.SelectedItem?.Path))
                {
                    return null;
                }

                var containerName = GetContainerTypeLabel(mWorkspaceService.SelectedItem);

                return containerName.GetLastWord() + " _method";
            }
        }

        /// <summary>
        /// This follows the same rules as ApplicationMethodText with a " _form" suffix, but also
        /// tolerates a null workspace service by returning null.
        /// </summary>
        public string ApplicationFormText
        {
            get
            {
                if (String.IsNullOrWhiteSpace(mWorkspaceService?.SelectedItem?.Path))
                {
                    return null;
                }

                var containerName = GetContainerTypeLabel(mWorkspaceService.SelectedItem);

                return containerName.GetLastWord() + " _form";
            }
        }

        /// <summary>
        /// This is false when there is no autopilot service; otherwise it passes on that service's
        /// own flag at each read.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (mAutopilotService == null)
                {
                    return false;
                }

                return mAutopilotService.IsEnabled;
            }
        }

        /// <summary>
        /// The setter always raises PropertyChanged without an equality check, because each load
        /// replaces the whole collection.
        /// </summary>
        public SortedObservableCollection<MenuItemModel> SampleProjects
        {
            get
            {
                return mSampleProjects;
            }
            set
            {
                this.mSampleProjects = value;
                RaisePropertyChanged(nameof(SampleProjects));
            }
        }

        /// <summary>
        /// Sample projects are offered only while the debugger is Inactive or absent, like the
        /// theme and run-without-debugger entries.
        /// </summary>
        public Visibility SampleProjectsVisibility
        {
            get
            {
                if (this.DebuggerService == null || this.DebuggerService.State == DebuggerState.Inactive)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// This is always Collapsed, so the bound entry never shows, even though UpdateCommands
        /// raises a change for it.
        /// </summary>
        public Visibility AICallTrackerVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This is always Collapsed, so the task modeler tools entry never shows.
        /// </summary>
        public Visibility TaskModelerToolsVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// All command properties are assigned only in the dependency-injection constructor. Those
        /// with a private setter could be replaced inside this class, but none are.
        /// </summary>
        public ICommand OpenWorkspaceCommand { get; private set; }
        public ICommand CreateNewProjectCommand { get; private set; }
        public ICommand UpgradeLegacyProjectCommand { get; private set; }
        public ICommand RenameWorkspaceCommand { get; private set; }
        public ICommand QuickStartCommand { get; private set; }
        public ICommand SaveDesignerCommand { get; private set; }
        public ICommand SaveTemplateCommand { get; private set; }
        public ICommand CloseDesignerCommand { get; private set; }
        public ICommand DeployProjectCommand { get; private set; }
        public ICommand DebuggerViewCommand { get; private set; }
        public ICommand NativeControlExplorerCommand { get; private set; }
        public ICommand HelpCommand { get; private set; }
        public ICommand CollaborationCenterCommand { get; private set; }
        public ICommand AskQuestionCommand { get; private set; }
        public ICommand WhatsNewCommand { get; private set; }
        public ICommand RpaHomeCommand { get; private set; }
        public ICommand AutopilotCommand { get; private set; }
        public ICommand AboutCommand { get; private set; }
        public ICommand AddItemCommand { get; private set; }
        public ICommand UnloadedCommand { get; private set; }
        public ICommand StepIntoCommand { get; }
        public ICommand StepOutCommand { get; }
        public ICommand StepOverCommand { get; }
        public ICommand StepBackCommand { get; }
        public ICommand RunContinueCommand { get; }
        public ICommand RunWithoutDebuggerCommand { get; }
        public ICommand TestAutomationCommand { get; }
        public ICommand TestAutomationWithoutDebuggerCommand { get; }
        public ICommand DisableAllBreakPointsCommand { get; }
        public ICommand DeleteAllBreakPointsCommand { get; }
        public ICommand StopCommand { get; }
        public ICommand OptionsCommand { get; }
        public ICommand ShortcutCommand { get; }
        public ICommand AnalyzeCommand { get; }
        public ICommand ChangeThemeCommand { get; }
        public ICommand PasswordManagerCommand { get; }
        public ICommand TestExplorerCommand { get; }
        public ICommand TaskModelerCommand { get; }
        public ICommand LoadSampleProjectsCommand { get; }
        public ICommand CopyToProjectFolderCommand { get; }
        public ICommand AICallTrackerCommand { get; }
        public ICommand ImportTaskModelCommand { get; }

        public ICommand OpenSelectTemplateDialogCommand { get; }

        /// <summary>
        /// The item argument is not used. The raised properties re-read SelectedItem from the
        /// workspace service, so they always reflect its current selection.
        /// </summary>
        public void NotifyWorkspaceSelectionChanged(IWorkspaceItem item)
        {
            RaisePropertyChanged(nameof(AddApplicationMethodVisibility));
            RaisePropertyChanged(nameof(AddApplicationWinFormVisibility));
            RaisePropertyChanged(nameof(AddContainerItemsVisibility));
            RaisePropertyChanged(nameof(ApplicationMethodText));
            RaisePropertyChanged(nameof(ApplicationFormText));
        }

        /// <summary>
        /// Explorer changes need no menu update, so this handler does nothing.
        /// </summary>
        public void NotifyWorkspaceExplorerChanged(ExplorerInfo explorerInfo)
        {
        }

        /// <summary>
        /// The visibility fields are switched before UpdateCommands, so the EditVisibility and
        /// TestExplorerVisibility values it raises are already the new ones. Path.GetDirectoryName
        /// drops the file part, so a workspace at C:\Work\Demo\file gives C:\Work\Demo.
        /// </summary>
        public void NotifyWorkspaceOpening(string workspace)
        {
            WorkspaceVisibility = Visibility.Visible;
            NoWorkspaceVisibility = Visibility.Collapsed;
            WorkspaceDirectory = Path.GetDirectoryName(workspace);
            UpdateCommands();
            // Both availability flags are recomputed from the workspace index as it stands while
            // the workspace is opening.
            this.UpdateGlobalContainerAvailability();
            this.UpdateEnvironmentOverridesAvailability();
        }

        /// <summary>
        /// This only refreshes command state; visibilities were already set while the workspace was
        /// opening.
        /// </summary>
        public void NotifyWorkspaceOpened(string workspace)
        {
            UpdateCommands();
        }

        /// <summary>
        /// Returning true means the menu never vetoes closing a workspace.
        /// </summary>
        public bool NotifyWorkspaceClosing(string workspace)
        {
            return true;
        }

        public void NotifyWorkspaceClosingCancelled(string workspace)
        {
        }

        /// <summary>
        /// This reverses the opening steps but leaves the two availability flags as they were; the
        /// next opening recomputes them.
        /// </summary>
        public void NotifyWorkspaceClosed(string workspace)
        {
            WorkspaceVisibility = Visibility.Collapsed;
            NoWorkspaceVisibility = Visibility.Visible;
            WorkspaceDirectory = null;
            UpdateCommands();
        }

        public void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace)
        {
        }

        /// <summary>
        /// Folders and other non-file items are ignored. A file whose extension matches either
        /// tracked extension, ignoring case, triggers a full rescan of the index instead of simply
        /// setting the flag, so the flag reflects the index contents.
        /// </summary>
        public void NotifyWorkspaceItemAdded(string path, ItemType type)
        {
            if (type != ItemType.File)
            {
                return;
            }

            string extension = Path.GetExtension(path);

            if (extension.Equals(mGlobalsExtension, StringComparison.OrdinalIgnoreCase))
            {
                this.UpdateGlobalContainerAvailability();
                return;
            }

            if (extension.Equals(this.mEnvironmentExtension, StringComparison.OrdinalIgnoreCase))
            {
                this.UpdateEnvironmentOverridesAvailability();
                return;
            }
        }

        public void NotifyWorkspaceItemRenamed(string oldPath, string newPath, ItemType type)
        {
        }

        public void NotifyWorkspaceItemDeleted(string path, ItemType type)
        {
        }

        /// <summary>
        /// A null or empty new file name means no designer is active: the designer menu collapses
        /// and all three captions are emptied. Otherwise the captions are rebuilt for the new file.
        /// Both paths end with UpdateCommands.
        /// </summary>
        public void NotifyActiveDesignerChanged(string oldFileName, string newFileName)
        {
            if (string.IsNullOrEmpty(newFileName))
            {
                this.DesignerVisibility = Visibility.Collapsed;
                this.SaveDesignerFileName = string.Empty;
                this.SaveTemplateFileName = string.Empty;
                this.CloseDesignerFileName = string.Empty;
            }
            else
            {
                this.UpdateDesigner(newFileName);
            }
            this.UpdateCommands();
        }

        public void NotifyDesignerOpening(string fileName, bool isReadOnly, bool activate)
        {
        }

        /// <summary>
        /// The captions follow the opened file whatever the read-only and activate flags are;
        /// NotifyActiveDesignerChanged later resets them if another designer becomes active.
        /// </summary>
        public void NotifyDesignerOpened(string fileName, bool isReadOnly, bool activate)
        {
            this.UpdateDesigner(fileName);
            this.UpdateCommands();
        }

        /// <summary>
        /// Returning true means the menu never stops a designer from closing.
        /// </summary>
        public bool NotifyDesignerCanClose(string fileName)
        {
            return true;
        }

        public void NotifyDesignerClosing(string fileName)
        {
        }

        public void NotifyDesignerClosed(string fileName)
        {
        }

        public void NotifyDesignerChanged(string fileName)
        {
        }

        public void NotifyDesignerSaved(string fileName)
        {
        }

        /// <summary>
        /// Called through the startup events. This is the only place the current theme is announced
        /// to the view.
        /// </summary>
        public void NotifyLoaded()
        {
            UpdateCommands();
            RaisePropertyChanged(nameof(CurrentTheme));
        }

        /// <summary>
        /// Every property that depends on the debugger state is re-raised, so captions and
        /// visibilities switch when a run starts, pauses or stops.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void DebuggerService_StateChanged(object sender, DebuggerStateChangeEventArgs e)
        {
            this.RaisePropertyChanged(nameof(this.RunContinueText));
            this.RaisePropertyChanged(nameof(this.TestAutomationVisibility));
            this.RaisePropertyChanged(nameof(this.StopVisibility));
            this.RaisePropertyChanged(nameof(this.RunAllWithoutDebuggerVisibility));
            RaisePropertyChanged(nameof(ThemeVisibility));
            RaisePropertyChanged(nameof(this.SampleProjectsVisibility));
        }

        #region Command executions

        /// <summary>
        /// This delegates entirely to the workspace service, which presents its own open flow.
        /// </summary>
        protected internal void OpenWorkspaceExecute(object parameter)
        {
            mWorkspaceService.Open();
        }

        /// <summary>
        /// The workspace commands that share this gate are disabled while a workspace is opening or
        /// the debugger is in any state other than Inactive.
        /// </summary>
        protected internal bool OpenWorkspaceCanExecute(object parameter)
        {
            return IsWorkspaceManagementState();
        }

        protected internal void RenameWorkspaceExecute(object parameter)
        {
            this.mWorkspaceService.RenameWorkspace();
        }

        protected internal bool RenameWorkspaceCanExecute(object parameter)
        {
            return IsWorkspaceManagementState();
        }

        protected internal bool UpgradeLegacyProjectCanExecute(object parameter)
        {
            return IsWorkspaceManagementState();
        }

        /// <summary>
        /// The upgraded workspace is opened only when the upgrade reports both success and a
        /// changed workspace. A successful upgrade with no change leaves the current workspace as
        /// it is.
        /// </summary>
        protected internal void UpgradeLegacyProjectExecute(object parameter)
        {
            if (mLegacyUpgradeService.PerformUpgrade(out string upgradedWorkspacePath, out bool hasWorkspaceChanged) && hasWorkspaceChanged)
            {
                mWorkspaceService.Open(upgradedWorkspacePath);
            }
        }

        /// <summary>
        /// This returns quietly when no designer is active, because the can-execute check below
        /// does not look at the active file.
        /// </summary>
        protected internal void SaveDesignerExecute(object parameter)
        {
            var fileName = this.mDesignerService.GetActiveFileName();

            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            this.mDesignerService.Save(fileName);
        }

        protected internal bool SaveDesignerCanExecute(object parameter)
        {
            return IsWorkspaceManagementState();
        }

        /// <summary>
        /// This has the same early return as saving the designer, but the template editor service
        /// does the saving.
        /// </summary>
        protected internal void SaveTemplateExecute(object parameter)
        {
            var fileName = this.mDesignerService.GetActiveFileName();

            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            this.mTemplateEditorService.SaveTemplate(fileName);
        }

        /// <summary>
        /// The checks run from cheapest to most specific: management state, then an active file,
        /// then whether the template editor accepts that file. Any failure disables the command.
        /// </summary>
        protected internal bool SaveTemplateCanExecute(object parameter)
        {
            if (!IsWorkspaceManagementState())
            {
                return false;
            }

            var fileName = this.mDesignerService.GetActiveFileName();

            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            return mTemplateEditorService.CanSaveTemplate(fileName);
        }

        /// <summary>
        /// There is no can-execute check, so this guards against having no active file itself. The
        /// second argument is passed exactly as the menu requires.
        /// </summary>
        protected internal void CloseDesignerExecute(object parameter)
        {
            var fileName = this.mDesignerService.GetActiveFileName();

            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            this.mDesignerService.Close(fileName, true);
        }

        /// <summary>
        /// Deployment needs a project ID. A blank one shows an error through the message service
        /// under the shell logger category, and nothing is deployed.
        /// </summary>
        protected internal void DeployProjectExecute(object parameter)
        {
            if (String.IsNullOrWhiteSpace(this.mProjectInformationService.ProjectId))
            {
                this.mMessageService.ShowError(ShellLoggerConsts.SHELL, null, "Unable to deploy project: No Project ID found.");
                return;
            }

            this.mDeploymentService.Deploy();
        }

        /// <summary>
        /// Deployment is allowed with no debugger service, while Inactive, or while Running; any
        /// other state, Paused included, disables it.
        /// </summary>
        protected internal bool DeployProjectCanExecute(object parameter)
        {
            return this.DebuggerService == null || this.DebuggerService.State == DebuggerState.Inactive || this.DebuggerService.State == DebuggerState.Running;
        }

        protected internal void DebuggerViewExecute(object parameter)
        {
            this.mDebuggerToolsDisplayService.ShowDebuggerToolsView();
        }

        /// <summary>
        /// The debugger tools view and the native control explorer are offered only while the
        /// workspace section is Visible.
        /// </summary>
        protected internal bool DebuggerViewCanExecute(object parameter)
        {
            return this.WorkspaceVisibility == Visibility.Visible;
        }

        /// <summary>
        /// The UI connectors service is resolved from the service provider on each call rather than
        /// injected.
        /// </summary>
        protected internal void NativeControlExplorerExecute(object parameter)
        {
            var uiGenerator = this.ServiceProvider.GetInstance<IUIConnectorsViewService>();
            uiGenerator.ShowNativeControlExplorer();
        }

        protected internal bool NativeControlExplorerCanExecute(object parameter)
        {
            return this.WorkspaceVisibility == Visibility.Visible;
        }

        protected internal void AboutExecute(object parameter)
        {
            this.mDialogService.ShowDialog<AboutWindow, bool>(null);
        }

        /// <summary>
        /// The parameter must be an object array of exactly three values, in the order AddType,
        /// AddToContainerType, AddToSystemFolderType; for example, { AddType.WinForm,
        /// AddToContainerType.Add, AddToSystemFolderType.DoNotAdd }. Any other shape throws
        /// ArgumentException, and elements of the wrong type fail when unboxed.
        /// </summary>
        protected internal void AddItemExecute(object parameter)
        {
            if (parameter is not object[] items || items.Length != 3)
            {
                throw new ArgumentException($@"Invalid argument: {parameter}");
            }

            this.mWorkspaceItemService.AddWorkspaceItem((AddType)items[0], (AddToContainerType)items[1], (AddToSystemFolderType)items[2]);
        }

        /// <summary>
        /// Enablement comes from the workspace item service alone and ignores the command
        /// parameter.
        /// </summary>
        protected internal bool AddItemCanExecute(object parameter)
        {
            return this.mWorkspaceItemService.CanAddWorkspaceItem();
        }

        /// <summary>
        /// Creating a new project and quick start both use the same gate and differ only in which
        /// creator dialog they open.
        /// </summary>
        protected internal void CreateNewProjectExecute(object parameter)
        {
            this.mWorkspaceCreatorDialog.CreateDefaultWorkspace();
        }

        protected internal bool CreateNewProjectCanExecute(object parameter)
        {
            return IsWorkspaceManagementState();
        }

        protected internal void QuickStartExecute(object parameter)
        {
            this.mWorkspaceCreatorDialog.CreateWizardWorkspace();
        }

        protected internal bool QuickStartCanExecute(object parameter)
        {
            return IsWorkspaceManagementState();
        }

        /// <summary>
        /// This detaches the window state handler attached in the constructor; after that, window
        /// state changes no longer refresh commands.
        /// </summary>
        protected internal void UnloadExecute(object parameter)
        {
            WindowStateMonitor.WindowStateChanged -= OnWindowStateChanged;
        }

        /// <summary>
        /// Stepping into, out of and over is possible only when a debugger service exists and is
        /// Paused.
        /// </summary>
        protected internal bool StepIntoCanExecute(object parameter)
        {
            return this.DebuggerService != null && this.DebuggerService.State == DebuggerState.Paused;
        }

        protected internal void StepIntoExecute(object parameter)
        {
            this.DebuggerService.StepInto();
        }

        protected internal bool StepOutCanExecute(object parameter)
        {
            return this.DebuggerService != null && this.DebuggerService.State == DebuggerState.Paused;
        }

        protected internal void StepOutExecute(object parameter)
        {
            this.DebuggerService.StepOut();
        }

        protected internal bool StepOverCanExecute(object parameter)
        {
            return this.DebuggerService != null && this.DebuggerService.State == DebuggerState.Paused;
        }

        protected internal void StepOverExecute(object parameter)
        {
            this.DebuggerService.StepOver();
        }

        /// <summary>
        /// Stepping back also requires the debugger to report that it supports stepping back.
        /// </summary>
        protected internal bool StepBackCanExecute(object parameter)
        {
            return this.DebuggerService != null && this.DebuggerService.State == DebuggerState.Paused && this.DebuggerService.StepBackSupported;
        }

        protected internal void StepBackExecute(object parameter)
        {
            this.DebuggerService.StepBack();
        }

        /// <summary>
        /// A null debugger disables the command, and only Inactive or Paused enables it. These are
        /// exactly the two states RunContinueExecute handles.
        /// </summary>
        protected internal bool RunContinueCanExecute(object parameter)
        {
            return this.DebuggerService != null && (this.DebuggerService.State == DebuggerState.Inactive || this.DebuggerService.State == DebuggerState.Paused);
        }

        /// <summary>
        /// Inactive starts a run with true passed to Start; Paused resumes. Any other state throws
        /// ApplicationException, which the can-execute check normally prevents.
        /// </summary>
        protected internal void RunContinueExecute(object parameter)
        {
            switch (this.DebuggerService.State)
            {
                case DebuggerState.Inactive:
                    this.DebuggerService.Start(true);
                    break;
                case DebuggerState.Paused:
                    this.DebuggerService.Resume();
                    break;
                default:
                    throw new ApplicationException($@"{"DebuggerService"} is in invalid state: {this.DebuggerService.State}");
            }
        }

        /// <summary>
        /// This uses the same Start call as RunContinueExecute but passes false, and is enabled
        /// only while Inactive.
        /// </summary>
        protected internal void RunWithoutDebuggerExecute(object parameter)
        {
            this.DebuggerService.Start(false);
        }

        protected internal bool RunWithoutDebuggerCanExecute(object parameter)
        {
            return this.DebuggerService != null && this.DebuggerService.State == DebuggerState.Inactive;
        }

        /// <summary>
        /// Four checks must pass in order: a debugger exists and is Inactive, a designer is active,
        /// it has a file name, and the capabilities service supports testing for that file. For
        /// example, an Inactive debugger with no active designer returns false.
        /// </summary>
        protected internal bool TestAutomationCanExecute(object parameter)
        {
            if (this.DebuggerService == null || this.DebuggerService.State != DebuggerState.Inactive)
            {
                return false;
            }

            var activeDesigner = mDesignerIndexService.GetActiveDesigner();

            if (activeDesigner == null)
            {
                return false;
            }

            var designerFile = this.mDesignerService.GetActiveFileName();

            if (String.IsNullOrEmpty(designerFile))
            {
                return false;
            }

            return mCapabilitiesService.SupportsTesting(designerFile);
        }

        /// <summary>
        /// The designer id is passed even if it is null. The without-debugger variant below returns
        /// early on a missing id instead.
        /// </summary>
        protected internal void TestAutomationExecute(object parameter)
        {
            var activeDesigner = mDesignerIndexService.GetActiveDesigner();

            this.DebuggerService.TestAutomation(activeDesigner?.Id, true);
        }

        /// <summary>
        /// A null or empty id means no test is started.
        /// </summary>
        protected internal void TestAutomationWithoutDebuggerExecute(object parameter)
        {
            var id = this.mDesignerIndexService.GetActiveDesigner()?.Id;

            if (String.IsNullOrEmpty(id))
            {
                return;
            }

            this.DebuggerService.TestAutomation(id, false);
        }

        /// <summary>
        /// Both breakpoint commands have no can-execute check and act on all breakpoints through
        /// the manager service.
        /// </summary>
        protected internal void DeleteAllBreakPointsExecute(object parameter)
        {
            this.mBreakpointsManagerService.RemoveAllBreakpoints();
        }

        protected internal void DisableAllBreakPointsExecute(object parameter)
        {
            this.mBreakpointsManagerService.DisableAllBreakpoints();
        }

        /// <summary>
        /// Stop is enabled exactly when the Stop entry is visible, that is, when a debugger exists
        /// and is not Inactive.
        /// </summary>
        protected internal bool StopCanExecute(object parameter)
        {
            return this.StopVisibility == Visibility.Visible;
        }

        protected internal void StopExecute(object parameter)
        {
            this.DebuggerService.Stop();
        }

        protected internal void OptionsExecute(object parameter)
        {
            this.mDialogService.ShowDialog<OptionsWindow, bool>(null);
        }

        /// <summary>
        /// The active file name is passed as it is, even if null or empty. The debugger tools view
        /// is shown only when the analysis dialog returns true.
        /// </summary>
        protected internal void AnalyzeExecute(object parameter)
        {
            if (this.mProjectAnalysisService.ShowAnalyzeDialog(this.mDesignerService.GetActiveFileName(), true))
            {
                this.mDebuggerToolsDisplayService.ShowDebuggerToolsView();
            }
        }

        /// <summary>
        /// Analysis needs a debugger service in the Inactive state.
        /// </summary>
        protected internal bool AnalyzeCanExecute(object parameter)
        {
            return this.DebuggerService != null && this.DebuggerService.State == DebuggerState.Inactive;
        }

        /// <summary>
        /// A null parameter throws ArgumentNullException, and any non-ThemeType value throws
        /// ArgumentException naming its runtime type. Only a boxed ThemeType reaches the theme
        /// service.
        /// </summary>
        protected internal void ChangeThemeExecute(object parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            ThemeType theme;
            if (parameter is ThemeType type)
            {
                theme = type;
            }
            else
            {
                throw new ArgumentException($@"Type {parameter.GetType()} is not a valid theme type");
            }

            mThemeService.ChangeTheme(theme);
        }

        /// <summary>
        /// Both the password manager and the test explorer commands have no can-execute check and
        /// simply open their dialogs or views.
        /// </summary>
        protected internal void PasswordManagerExecute(object parameter)
        {
            mPasswordManagerDialogService.ShowPasswordManagerDialog();
        }

        protected internal void TestExplorerExecute(object parameter)
        {
            this.mWorkspaceUnitTestsService.OpenUnitTests();
        }

        /// <summary>
        /// Resolved beside the application. For example, C:\App gives
        /// C:\App\TaskModeler\Torrovio.TaskModeler.exe.
        /// </summary>
        protected internal void TaskModelerExecute(object parameter)
        {
            string taskModelerExePath = Path.Combine(mApplicationInformation.ApplicationPath, TASK_MODELER_EXE_NAME);

            this.mProcessService.StartProcess(taskModelerExePath);
        }

        #endregion

        /// <summary>
        /// The caption comes from the designer tabs service, not from the raw file name. For a
        /// caption "Login", the menu shows "Save Login", "Save Login as template" and "Close
        /// Login".
        /// </summary>
        protected internal void UpdateDesigner(string fileName)
        {
            var designerTabsService = this.ServiceProvider.GetInstance<IDesignerTabsService>();
            fileName = designerTabsService.GetDesignerCaption(fileName);

            this.DesignerVisibility = Visibility.Visible;
            this.SaveDesignerFileName = "Save " + fileName;
            this.SaveTemplateFileName = "Save " + fileName + " as template";
            this.CloseDesignerFileName = "Close " + fileName;
        }

        /// <summary>
        /// The parameter must be a boxed ApplicationShortcut; anything else, including null, throws
        /// ArgumentException before the shortcut service is called.
        /// </summary>
        protected internal void ShortcutExecute(object parameter)
        {
            if (!(parameter is ApplicationShortcut))
            {
                throw new ArgumentException($"Parameter of {typeof(ApplicationShortcut)} is expected");
            }

            mApplicationShortcutsService.OpenShortcut((ApplicationShortcut)parameter);
        }

        /// <summary>
        /// This returns false while a workspace is opening or while the debugger is in any
        /// non-Inactive state. For example, an Opened workspace with a Paused debugger returns
        /// false, so the open, rename, create and save commands are disabled.
        /// </summary>
        protected internal bool IsWorkspaceManagementState()
        {
            if (this.mWorkspaceService.State == WorkspaceState.Opening)
            {
                return false;
            }

            if (this.DebuggerService.State != DebuggerState.Inactive)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The label comes from the most specific container: first the container file registered
        /// for the item's path, then a container parent, and otherwise the item's own path. The
        /// capabilities service then supplies the container label; its first output is discarded.
        /// </summary>
        protected internal string GetContainerTypeLabel(IWorkspaceItem item)
        {
            var path = item.Path;
            var file = mWorkspaceContainerService.GetContainerFileByPath(path);

            if (file != null)
            {
                path = file.Path;
            }
            else if (item.Parent != null && item.Parent.IsContainer)
            {
                path = item.Parent.Path;
            }

            mCapabilitiesService.GetFileTypeInfo(path, out _, out var containerLabel);

            return containerLabel;
        }

        /// <summary>
        /// The autopilot window is shown with true passed as its argument, with no can-execute
        /// check.
        /// </summary>
        protected internal void AutopilotExecute(object parameter)
        {
            mAutopilotService.ShowWindow(true);
        }

        /// <summary>
        /// The help-related commands each pass a fixed address to OpenUrl.
        /// </summary>
        protected internal void HelpExecute(object parameter)
        {
            OpenUrl(STUDIO_RUNTIME_HELP_URL);
        }

        protected internal void CollaborationCenterExecute(object parameter)
        {
            OpenUrl(COLLABORATION_CENTER_URL);
        }

        protected internal void AskQuestionExecute(object parameter)
        {
            OpenUrl(ASK_QUESTION_URL);
        }

        protected internal void WhatsNewExecute(object parameter)
        {
            OpenUrl(WHATS_NEW_URL);
        }

        protected internal void RpaHomeExecute(object parameter)
        {
            OpenUrl(RPA_HOME_URL);
        }

        /// <summary>
        /// A single submenu collection, holding one "Copy to project folder" entry, is shared by
        /// every sample item. Each item's header is its file name without extension, so a sample at
        /// ...\Orders.sample appears as "Orders", and its full path is kept as FilePath.
        /// </summary>
        protected internal void LoadSampleProjectsExecute(object parameter)
        {
            IEnumerable<string> files = mWorkspaceSampleService.GetSampleProjects();
            var subMenu = new ObservableCollection<MenuItemModel>() { new MenuItemModel(COPY_TO_PROJECT_FOLDER_HEADER, null, CopyToProjectFolderCommand) };
            this.SampleProjects = new SortedObservableCollection<MenuItemModel>(files.Select(file => new MenuItemModel(Path.GetFileNameWithoutExtension(file), file, null, subMenu)));
        }

        /// <summary>
        /// The parameter must be a MenuItemModel; anything else is ignored. The copy uses its
        /// FilePath and Header, and a blank destination folder ends the command before the user is
        /// asked anything.
        /// </summary>
        protected internal void CopyToProjectFolderExecute(object parameter)
        {
            if (parameter is not MenuItemModel model)
            {
                return;
            }

            var destinationFolder = mWorkspaceSampleService.CopySampleProject(model.FilePath, model.Header);

            if (String.IsNullOrWhiteSpace(destinationFolder))
            {
                return;
            }

            // The workspace is opened from the copied folder only if the user confirms; declining
            // leaves the copy in place without opening it.
            if (!mMessageService.ShowMessageConfirmation("The '" + model.Header + "' sample project has been copied into the project folder.\r\n\r\nWould you like to open the project?"))
            {
                return;
            }

            mWorkspaceService.Open(destinationFolder);
        }

        protected internal void ImportTaskModelExecute(object parameter)
        {
            mRecordingImportService.ImportRecording();
        }

        /// <summary>
        /// The AI call tracker is allowed only when the workspace state is Opened, so it is
        /// disabled while a workspace is opening.
        /// </summary>
        protected internal bool AICallTrackerCanExecute(object parameter)
        {
            return mWorkspaceService.State == WorkspaceState.Opened;
        }

        protected internal void AICallTrackerExecute(object parameter)
        {
            mAICallTrackerService.ShowWindow();
        }

        protected internal void OpenSelectTemplateDialogExecute(object parameter)
        {
            mTemplateEditorDialogService.OpenSelectTemplateDialog(SelectTemplateDialogMode.Open);
        }

        /// <summary>
        /// This raises the properties that depend on workspace and shell state, then has the
        /// command manager refresh commands. Workspace, designer, startup and window events all
        /// funnel through here.
        /// </summary>
        private void UpdateCommands()
        {
            RaisePropertyChanged(nameof(AddVisibility));
            RaisePropertyChanged(nameof(EditVisibility));
            RaisePropertyChanged(nameof(TestExplorerVisibility));
            RaisePropertyChanged(nameof(AICallTrackerVisibility));

            this.mCommandManagerService.RefreshCommands();
        }

        /// <summary>
        /// The address goes through the same process-start call that TaskModelerExecute uses for
        /// the executable.
        /// </summary>
        private void OpenUrl(string url)
        {
            this.mProcessService.StartProcess(url);
        }

        /// <summary>
        /// The new window state itself is ignored; any change just re-evaluates menu state.
        /// </summary>
        private void OnWindowStateChanged(WindowState state)
        {
            UpdateCommands();
        }

        /// <summary>
        /// This scans every indexed file for the shared designer extension, ignoring case. A null
        /// file list gives false. For example, an index holding one file with that extension in
        /// upper case sets the flag to true and hides AddContainerVisibility.
        /// </summary>
        private void UpdateGlobalContainerAvailability()
        {
            var allFiles = this.mWorkspaceIndexService.GetAllFiles();
            this.GlobalContainerAvailable = allFiles != null && allFiles.Any(f => Path.GetExtension(f.Path).Equals(this.mGlobalsExtension, StringComparison.OrdinalIgnoreCase));
            this.RaisePropertyChanged(nameof(this.AddContainerVisibility));
        }

        /// <summary>
        /// This is the same scan for the environment extension; the result drives
        /// AddEnvironmentOverridesVisibility.
        /// </summary>
        private void UpdateEnvironmentOverridesAvailability()
        {
            var allFiles = this.mWorkspaceIndexService.GetAllFiles();
            this.EnvironmentOverridesAvailable = allFiles != null && allFiles.Any(f => Path.GetExtension(f.Path).Equals(this.mEnvironmentExtension, StringComparison.OrdinalIgnoreCase));
            this.RaisePropertyChanged(nameof(this.AddEnvironmentOverridesVisibility));
        }
    }
}
