/*
 * Backs the studio's main menu and custom title bar: it exposes captions, visibility flags and
 * commands for the view to bind to, and turns workspace, designer, startup, selection and debugger
 * events into property-change notifications. The full constructor stores the injected services,
 * builds the commands through the command factory, reads two special file extensions from the
 * capabilities service and only then subscribes to the event sources. Many visibility properties
 * are computed on each read from service state, so they stay correct only if their names are
 * raised whenever that state changes; the Notify methods, the debugger handler and UpdateCommands
 * do this. Command handlers mostly forward to a single service call, and their CanExecute methods
 * gate them on the debugger state, the workspace state and the active designer.
 */
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Core.UI.Windows;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Shared.Validations;
using Torrovio.Studio.Shared;
using Torrovio.Studio.UI.Utils;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Services;
using Torrovio.Studio.UI.Windows;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Workspace.Models;
using System.IO;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.Workspace.Templates;

namespace Torrovio.Studio.ViewModels
{
    /// <summary>
    /// Implements four event-sink interfaces. The full constructor registers this instance with
    /// each source through SubscribeEvents, so the Notify methods below run in response to those
    /// sources rather than to the view. UnloadExecute only detaches the window-state handler; these
    /// subscriptions are not undone anywhere in this class.
    /// </summary>
    public class MenuViewModel : BindableBase, IWorkspaceEvents, IDesignerEvents, IStartupEvents, IWorkspaceSelectionEvents
    {
        #region Variables

        /// <summary>
        /// Only the full constructor assigns these services, and each is used as injected. Under
        /// the parameterless constructor every one of them stays null, along with DebuggerService,
        /// WindowResizer and the command properties.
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
        private readonly IMainWindowService mMainWindowService;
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
        private readonly IBuddyUIService mBuddyUIService;

        /// <summary>
        /// Starts at the enum default, Visible, because Visibility.Visible is the zero value.
        /// NotifyLoaded, MaximizeCanExecute and OnWindowStateChanged overwrite it later to match
        /// the real window state.
        /// </summary>
        private Visibility mRestoreWindowVisible;
        /// <summary>
        /// Also starts at the Visible default, which matches the state before any workspace has
        /// opened. NotifyWorkspaceOpening collapses it and NotifyWorkspaceClosed shows it again.
        /// </summary>
        private Visibility mNoWorkspaceVisibility;
        /// <summary>
        /// Read once in the constructor from the capabilities service and never reassigned. Both
        /// are compared case-insensitively with Path.GetExtension results, both for newly added
        /// files and when scanning the indexed files, to detect the shared-globals and
        /// environment-override files.
        /// </summary>
        private readonly string mGlobalsExtension;
        private readonly string mEnvironmentExtension;
        /// <summary>
        /// Cached result of the template lookup in OthersVisibility. The flag below records that
        /// the cache is filled, so the lookup runs at most once per instance, even if templates
        /// change later.
        /// </summary>
        private Visibility mOthersVisibility;
        private bool mOthersVisibilityInitialized = false;
        /// <summary>
        /// Serves as the window title suffix in Caption and as the title of the stop-debugging
        /// confirmation shown by ExitExecute.
        /// </summary>
        private const string CAPTION = "Torrovio Robot Studio";
        /// <summary>
        /// Link targets for the help-menu commands. Each one is passed unchanged to OpenUrl by its
        /// own Execute method.
        /// </summary>
        private const string STUDIO_RUNTIME_HELP_URL = "https://docs.vendor.example/robotic-automation/help.html";
        private const string COLLABORATION_CENTER_URL = "https://support.vendor.example/";
        private const string ASK_QUESTION_URL = "https://support.vendor.example/node/add/question?horprd=PrdVer1394&platcap=PlatCap11";
        private const string WHATS_NEW_URL = "https://docs.vendor.example/robotic-automation/new-updated-features.html";
        private const string RPA_HOME_URL = "https://community.vendor.example/products/robotic-process-automation";
        #endregion

        #region Properties

        /// <summary>
        /// Starts at the bare product name, so the title is valid before any workspace event
        /// arrives.
        /// </summary>
        private string mCaption = CAPTION;
        public string Caption
        {
            get
            {
                return mCaption;
            }

            // A null or empty value resets the title to the bare product name; otherwise the value
            // is prefixed, e.g. "Orders" gives "Orders - Torrovio Robot Studio".
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    mCaption = CAPTION;
                }
                else
                {
                    mCaption = value + " - " + CAPTION;
                }

                RaisePropertyChanged("Caption");
            }
        }

        /// <summary>
        /// Starts Collapsed; NotifyLoaded, MaximizeCanExecute and OnWindowStateChanged are what
        /// switch it, always as the opposite of RestoreWindowVisible.
        /// </summary>
        private Visibility mMaximizeWindowVisible = Visibility.Collapsed;

        /// <summary>
        /// Shown through UpdateDesigner when a designer opens or becomes active, and collapsed by
        /// NotifyActiveDesignerChanged when no designer remains active.
        /// </summary>
        private Visibility mDesignerVisibility = Visibility.Collapsed;
        public Visibility DesignerVisibility
        {
            get
            {
                return mDesignerVisibility;
            }

            set
            {
                // Returning early on an equal value stops repeated events from raising needless
                // PropertyChanged notifications; the other stored visibilities and labels follow
                // the same pattern.
                if (mDesignerVisibility == value)
                {
                    return;
                }

                mDesignerVisibility = value;
                RaisePropertyChanged("DesignerVisibility");
            }
        }

        private Visibility mWorkspaceVisibility = Visibility.Collapsed;
        /// <summary>
        /// Menu label such as "Save Main" built by UpdateDesigner; reset to empty together with
        /// CloseDesignerFileName when no designer is active.
        /// </summary>
        private string mSaveDesignerFileName = string.Empty;

        public string SaveDesignerFileName
        {
            get
            {
                return mSaveDesignerFileName;
            }

            set
            {
                if (mSaveDesignerFileName == value)
                {
                    return;
                }

                mSaveDesignerFileName = value;
                RaisePropertyChanged("SaveDesignerFileName");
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
                if (mWorkspaceVisibility == value)
                {
                    return;
                }

                mWorkspaceVisibility = value;
                RaisePropertyChanged("WorkspaceVisibility");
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
                if (mNoWorkspaceVisibility == value)
                {
                    return;
                }

                mNoWorkspaceVisibility = value;
                RaisePropertyChanged("NoWorkspaceVisibility");
            }
        }

        /// <summary>
        /// Mirrors WorkspaceVisibility, but the WorkspaceVisibility setter raises only its own
        /// name. The view learns about a change here only when UpdateCommands raises
        /// "EditVisibility", which every workspace open and close handler does.
        /// </summary>
        public Visibility EditVisibility => WorkspaceVisibility;

        /// <summary>
        /// Set to the folder part of the workspace path when a workspace starts opening and cleared
        /// to null when it closes; a workspace rename leaves it untouched.
        /// </summary>
        protected internal string WorkspaceDirectory
        {
            get;
            set;
        }

        private string mCloseDesignerFileName = string.Empty;

        public string CloseDesignerFileName
        {
            get
            {
                return mCloseDesignerFileName;
            }

            set
            {
                if (mCloseDesignerFileName == value)
                {
                    return;
                }

                mCloseDesignerFileName = value;
                RaisePropertyChanged("CloseDesignerFileName");
            }
        }

        public Visibility MaximizeWindowVisible
        {
            get
            {
                return mMaximizeWindowVisible;
            }

            // Unlike the other setters, this one and RestoreWindowVisible's raise PropertyChanged
            // even when the value is unchanged, so every window-state update re-notifies the view.
            set
            {
                mMaximizeWindowVisible = value;
                RaisePropertyChanged("MaximizeWindowVisible");
            }
        }

        public Visibility RestoreWindowVisible
        {
            get
            {
                return mRestoreWindowVisible;
            }

            set
            {
                mRestoreWindowVisible = value;
                RaisePropertyChanged("RestoreWindowVisible");
            }
        }

        /// <summary>
        /// Hides the Add menu only while the state service reports the Startup shell state. With no
        /// state service, as under the parameterless constructor, it stays Visible. Derived flags
        /// such as AddContainerVisibility depend on it, and UpdateCommands raises its name.
        /// </summary>
        public Visibility AddVisibility
        {
            get
            {
                if (mStateChangeService != null && mStateChangeService.State == ShellState.Startup)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Visible when there is no debugger service or the debugger is Idle; any other debugger
        /// state collapses it. DebuggerService_StateChanged raises its name whenever the debugger
        /// state moves.
        /// </summary>
        public Visibility ThemeVisibility
        {
            get
            {
                if (DebuggerService == null || DebuggerService.State == DebuggerState.Idle)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// May be null. The visibility getters and most CanExecute methods treat a null debugger as
        /// Idle or as unavailable, while the Execute methods call it directly and rely on their
        /// CanExecute having passed first.
        /// </summary>
        protected internal IDebuggerService DebuggerService
        {
            get;
            set;
        }

        /// <summary>
        /// Assigned once in the full constructor, which initializes it and subscribes
        /// OnWindowStateChanged to its WindowStateChanged event.
        /// </summary>
        public IWindowResizer WindowResizer
        {
            get;
        }

        /// <summary>
        /// Asks the item creator on every read whether an automation item can be added to a
        /// container without a system folder. The answer depends on the current selection, which is
        /// why NotifyWorkspaceSelectionChanged re-raises this name.
        /// </summary>
        public Visibility AddApplicationMethodVisibility
        {
            get
            {
                if (mWorkspaceItemCreator.CanAddWorkspaceItem(AddType.Automation, AddToContainerType.Add, AddToSystemFolderType.DoNotAdd))
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility AddApplicationWinFormVisibility
        {
            get
            {
                if (mWorkspaceItemCreator.CanAddWorkspaceItem(AddType.WinForm, AddToContainerType.Add, AddToSystemFolderType.DoNotAdd))
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the container submenu when at least one of the two item kinds can be added. For
        /// example, if automation is allowed but WinForm is not, the first test is Visible and this
        /// returns Visible.
        /// </summary>
        public Visibility AddContainerItemsVisibility
        {
            get
            {
                if (AddApplicationMethodVisibility == Visibility.Visible || AddApplicationWinFormVisibility == Visibility.Visible)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Recomputed by UpdateGlobalContainerAvailability from the whole file index; true once any
        /// indexed file has the globals extension.
        /// </summary>
        protected internal bool GlobalContainerAvailable { get; set; }
        protected internal bool EnvironmentOverridesAvailable { get; set; }

        /// <summary>
        /// Offers to add a globals container only while adding is possible and none exists yet. For
        /// example, in a workspace with no globals file outside the Startup state, this is Visible;
        /// once such a file is added, NotifyWorkspaceItemAdded rescans and it becomes Collapsed.
        /// </summary>
        public Visibility AddContainerVisibility
        {
            get
            {
                if (AddVisibility == Visibility.Visible && !GlobalContainerAvailable)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Same rule as AddContainerVisibility, but for the environment-override file, driven by
        /// EnvironmentOverridesAvailable.
        /// </summary>
        public Visibility AddEnvironmentOverridesVisibility
        {
            get
            {
                if (AddVisibility == Visibility.Visible && !EnvironmentOverridesAvailable)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The label follows RunContinueExecute: an Idle or missing debugger gives "Run all", which
        /// starts a run; any other state gives "Continue", which RunContinueExecute supports only
        /// in the Break state.
        /// </summary>
        public string RunContinueText
        {
            get
            {
                if (DebuggerService == null || DebuggerService.State == DebuggerState.Idle)
                {
                    return "Run all";
                }

                return "Continue";
            }
        }

        public Visibility RunAllWithoutDebuggerVisibility
        {
            get
            {
                if (DebuggerService == null || DebuggerService.State == DebuggerState.Idle)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility TestAutomationVisibility
        {
            get
            {
                if (DebuggerService == null || DebuggerService.State == DebuggerState.Idle)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The exact inverse of RunAllWithoutDebuggerVisibility; StopCanExecute reads this
        /// property, so Stop is enabled only while this reports Visible.
        /// </summary>
        public Visibility StopVisibility
        {
            get
            {
                if (DebuggerService != null && DebuggerService.State != DebuggerState.Idle)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility TestExplorerVisibility => WorkspaceVisibility;

        /// <summary>
        /// Shows the Others entry when at least one custom-file template exists, or when there is
        /// no template service. The result is computed on the first read only and cached, so
        /// templates added later do not change it, and no notification is ever raised for this
        /// name.
        /// </summary>
        public Visibility OthersVisibility
        {
            get
            {
                if (!mOthersVisibilityInitialized)
                {
                    if (mTemplateService == null || mTemplateService.GetWorkspaceTemplates(TemplateType.CustomFile).Count() > 0)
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
        /// Checked on each read against the shortcuts service; no notification is raised for this
        /// name, so the view sees the value as it was when the binding evaluated.
        /// </summary>
        public bool RobotManagerIsEnabled
        {
            get
            {
                return mApplicationShortcutsService.IsShortcutAvailable(ApplicationShortcut.RobotManager);
            }
        }

        /// <summary>
        /// Read straight from the theme service. NotifyLoaded raises its name once, so a theme
        /// change made elsewhere reaches the view only through a notification that is not raised in
        /// this class.
        /// </summary>
        public ThemeType CurrentTheme
        {
            get
            {
                return mThemeService.CurrentTheme;
            }
        }

        /// <summary>
        /// Returns null when nothing with a path is selected. Otherwise the container type label is
        /// reduced to its last word and " _method" is appended; the underscore makes the following
        /// letter the menu access key in WPF. If GetLastWord gives "Application", the text is
        /// "Application _method".
        /// </summary>
        public string ApplicationMethodText
        {
            get
            {
                if (string.IsNullOrWhiteSpace(mWorkspaceService.SelectedItem?.Path))
                {
                    return null;
                }

                var containerType = GetContainerTypeLabel(mWorkspaceService.SelectedItem);
                return containerType.GetLastWord() + " _method";
            }
        }

        /// <summary>
        /// Built like ApplicationMethodText but ending in " _form"; the selection handler raises
        /// both names together.
        /// </summary>
        public string ApplicationFormText
        {
            get
            {
                if (string.IsNullOrWhiteSpace(mWorkspaceService.SelectedItem?.Path))
                {
                    return null;
                }

                var containerType = GetContainerTypeLabel(mWorkspaceService.SelectedItem);
                return containerType.GetLastWord() + " _form";
            }
        }

        #endregion

        #region Commands
        public ICommand OpenWorkspaceCommand
        {
            get;
            private set;
        }

        public ICommand CreateNewProjectCommand
        {
            get;
            private set;
        }

        public ICommand UpgradeLegacyProjectCommand
        {
            get;
            private set;
        }

        public ICommand RenameWorkspaceCommand
        {
            get;
            private set;
        }

        public ICommand QuickStartCommand
        {
            get;
            private set;
        }

        public ICommand SaveDesignerCommand
        {
            get;
            private set;
        }

        public ICommand CloseDesignerCommand
        {
            get;
            private set;
        }

        public ICommand DeployProjectCommand
        {
            get;
            private set;
        }

        public ICommand ExitCommand
        {
            get;
            private set;
        }

        public ICommand MaximizeCommand
        {
            get;
            private set;
        }

        public ICommand MinimizeCommand
        {
            get;
            private set;
        }

        public ICommand RestoreCommand
        {
            get;
            private set;
        }

        public ICommand TitleDoubleClickCommand
        {
            get;
            private set;
        }

        public ICommand MenuDoubleClickCommand
        {
            get;
            private set;
        }

        public ICommand DebuggerViewCommand
        {
            get;
            private set;
        }

        public ICommand NativeControlExplorerCommand
        {
            get;
            private set;
        }

        public ICommand HelpCommand
        {
            get;
            private set;
        }

        public ICommand CollaborationCenterCommand
        {
            get;
            private set;
        }

        public ICommand AskQuestionCommand
        {
            get;
            private set;
        }

        public ICommand WhatsNewCommand
        {
            get;
            private set;
        }

        public ICommand RpaHomeCommand
        {
            get;
            private set;
        }

        public ICommand BuddyCommand {
            get;
            private set;
        }

        /// <summary>
        /// Reports the buddy service's own IsEnabled flag and falls back to false when that service
        /// was not injected.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (mBuddyUIService == null)
                {
                    return false;
                }
                return mBuddyUIService.IsEnabled;
            }
        }
        public ICommand AboutCommand
        {
            get;
            private set;
        }

        public ICommand AddItemCommand
        {
            get;
            private set;
        }

        public ICommand UnloadedCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The commands from here on are get-only auto-properties, so only a constructor can set
        /// them; the full constructor does so and the parameterless one leaves them null.
        /// </summary>
        public ICommand StepIntoCommand
        {
            get;
        }

        public ICommand StepOutCommand
        {
            get;
        }

        public ICommand StepOverCommand
        {
            get;
        }

        public ICommand StepBackCommand
        {
            get;
        }

        public ICommand RunContinueCommand
        {
            get;
        }

        public ICommand RunWithoutDebuggerCommand
        {
            get;
        }

        public ICommand TestAutomationCommand
        {
            get;
        }

        public ICommand TestAutomationWithoutDebuggerCommand
        {
            get;
        }

        public ICommand DisableAllBreakPointsCommand
        {
            get;
        }

        public ICommand DeleteAllBreakPointsCommand
        {
            get;
        }

        public ICommand StopCommand
        {
            get;
        }

        public ICommand OptionsCommand
        {
            get;
        }

        public ICommand ShortcutCommand
        {
            get;
        }

        public ICommand AnalyzeCommand
        {
            get;
        }

        public ICommand ChangeThemeCommand
        {
            get;
        }

        public ICommand PasswordManagerCommand
        {
            get;
        }

        public ICommand TestExplorerCommand
        {
            get;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Sets fixed sample values only. It injects no services and creates no commands, so
        /// command properties, DebuggerService and WindowResizer stay null, and getters that
        /// dereference services, such as RobotManagerIsEnabled or AddApplicationMethodVisibility,
        /// throw if read.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public MenuViewModel()
        {
            DesignerVisibility = Visibility.Visible;
            WorkspaceVisibility = Visibility.Visible;
            NoWorkspaceVisibility = Visibility.Collapsed;
            RestoreWindowVisible = Visibility.Visible;
            Caption = "test.project";
            SaveDesignerFileName = "Save test";
            CloseDesignerFileName = "Close test";
        }

        /// <summary>
        /// Stores the services, creates the commands, reads the special extensions, then subscribes
        /// to the event sources. That order means no event handler can run before the fields it
        /// reads, such as mGlobalsExtension, are set. The base class receives the service provider,
        /// which UpdateDesigner and NativeControlExplorerExecute later use to resolve services on
        /// demand.
        /// </summary>
        public MenuViewModel(IDIProvider serviceProvider, ICommandFactory commandFactory, IWorkspaceService workspaceService, IWorkspaceIndexService workspaceIndexService, IDesignerService designerService,
            IDeploymentService deploymentService, IDebuggerToolsDisplayService debuggerToolsDisplayService, IDialogService dialogService, IStateChangeService stateChangeService, IMessageService messageService,
            IMainWindowService mainWindowService, IWindowManagementService windowManagementService, IWorkspaceItemCreator workspaceItemCreator, IWorkspaceCreatorDialog workspaceCreatorDialog, IDebuggerService debuggerService,
            ISubscriberService<IStartupEvents> subscription, IProjectInformationService projectInformationService, IWindowResizer windowResizer, IDesignerIndexService designerIndexService,
            IBreakpointsManagerService breakpointsManagerService, ICapabilitiesService capabilitiesService, ISubscriberService<IWorkspaceSelectionEvents> selectionEventSubscription, IProjectAnalysisService projectAnalysisService,
            IApplicationShortcutsService applicationShortcutsService, ILegacyUpgradeService legacyUpgradeService, ITemplateService templateService, IThemeService themeService, IPasswordManagerDialogService passwordManagerDialogService,
            IWorkspaceUnitTestsService workspaceUnitTestsService, IWorkspaceContainerService workspaceContainerService, IBuddyUIService buddyUiService) : base(serviceProvider)
        {
            mWorkspaceService = workspaceService;
            mWorkspaceIndexService = workspaceIndexService;
            mDesignerService = designerService;
            mDesignerIndexService = designerIndexService;
            mDeploymentService = deploymentService;
            mDebuggerToolsDisplayService = debuggerToolsDisplayService;
            mDialogService = dialogService;
            mMessageService = messageService;
            mStateChangeService = stateChangeService;
            mMainWindowService = mainWindowService;
            mWindowManagementService = windowManagementService;
            mWorkspaceItemCreator = workspaceItemCreator;
            mWorkspaceCreatorDialog = workspaceCreatorDialog;
            mProjectInformationService = projectInformationService;
            mBreakpointsManagerService = breakpointsManagerService;
            mCapabilitiesService = capabilitiesService;
            DebuggerService = debuggerService;
            WindowResizer = windowResizer;
            mProjectAnalysisService = projectAnalysisService;
            mApplicationShortcutsService = applicationShortcutsService;
            mLegacyUpgradeService = legacyUpgradeService;
            mTemplateService = templateService;
            mThemeService = themeService;
            mPasswordManagerDialogService = passwordManagerDialogService;
            mWorkspaceUnitTestsService = workspaceUnitTestsService;
            mWorkspaceContainerService = workspaceContainerService;
            mBuddyUIService = buddyUiService;
            OpenWorkspaceCommand = commandFactory.CreateCommand(OpenWorkspaceExecute, OpenWorkspaceCanExecute);
            CreateNewProjectCommand = commandFactory.CreateCommand(CreateNewProjectExecute, CreateNewProjectCanExecute);
            RenameWorkspaceCommand = commandFactory.CreateCommand(RenameWorkspaceExecute, RenameWorkspaceCanExecute);
            UpgradeLegacyProjectCommand = commandFactory.CreateCommand(UpgradeLegacyProjectExecute, UpgradeLegacyProjectCanExecute);
            QuickStartCommand = commandFactory.CreateCommand(QuickStartExecute, QuickStartCanExecute);
            // Commands created without a CanExecute delegate have no gate from this class; their
            // Execute methods, such as SaveDesignerExecute, check the state themselves where
            // needed.
            SaveDesignerCommand = commandFactory.CreateCommand(SaveDesignerExecute);
            CloseDesignerCommand = commandFactory.CreateCommand(CloseDesignerExecute);
            DeployProjectCommand = commandFactory.CreateCommand(DeployProjectExecute, DeployProjectCanExecute);
            ExitCommand = commandFactory.CreateCommand(ExitExecute);
            MaximizeCommand = commandFactory.CreateCommand(MaximizeExecute, MaximizeCanExecute);
            RestoreCommand = commandFactory.CreateCommand(RestoreExecute, RestoreCanExecute);
            MinimizeCommand = commandFactory.CreateCommand(MinimizeExecute);
            TitleDoubleClickCommand = commandFactory.CreateCommand(TitleDoubleClickExecute);
            MenuDoubleClickCommand = commandFactory.CreateCommand(MenuDoubleClickExecute);
            DebuggerViewCommand = commandFactory.CreateCommand(DebuggerViewExecute, DebuggerViewCanExecute);
            NativeControlExplorerCommand = commandFactory.CreateCommand(NativeControlExplorerExecute, NativeControlExplorerCanExecute);
            HelpCommand = commandFactory.CreateCommand(HelpExecute);
            CollaborationCenterCommand = commandFactory.CreateCommand(CollaborationCenterExecute);
            AskQuestionCommand = commandFactory.CreateCommand(AskQuestionExecute);
            WhatsNewCommand = commandFactory.CreateCommand(WhatsNewExecute);
            RpaHomeCommand = commandFactory.CreateCommand(RpaHomeExecute);
            BuddyCommand = commandFactory.CreateCommand(BuddyExecute);
            AboutCommand = commandFactory.CreateCommand(AboutExecute);
            AddItemCommand = commandFactory.CreateCommand(AddItemExecute, AddItemCanExecute);
            UnloadedCommand = commandFactory.CreateCommand(UnloadExecute);
            RunContinueCommand = commandFactory.CreateCommand(RunContinueExecute, RunContinueCanExecute);
            RunWithoutDebuggerCommand = commandFactory.CreateCommand(RunWithoutDebuggerExecute, RunWithoutDebuggerCanExecute);
            TestAutomationCommand = commandFactory.CreateCommand(TestAutomationExecute, TestAutomationCanExecute);
            // Shares TestAutomationCanExecute with the debugger variant, so both test commands are
            // enabled under the same conditions.
            TestAutomationWithoutDebuggerCommand = commandFactory.CreateCommand(TestAutomationWithoutDebuggerExecute, TestAutomationCanExecute);
            StepIntoCommand = commandFactory.CreateCommand(StepIntoExecute, StepIntoCanExecute);
            StepOutCommand = commandFactory.CreateCommand(StepOutExecute, StepOutCanExecute);
            StepOverCommand = commandFactory.CreateCommand(StepOverExecute, StepOverCanExecute);
            StepBackCommand = commandFactory.CreateCommand(StepBackExecute, StepBackCanExecute);
            DeleteAllBreakPointsCommand = commandFactory.CreateCommand(DeleteAllBreakPointsExecute);
            DisableAllBreakPointsCommand = commandFactory.CreateCommand(DisableAllBreakPointsExecute);
            StopCommand = commandFactory.CreateCommand(StopExecute, StopCanExecute);
            OptionsCommand = commandFactory.CreateCommand(OptionsExecute);
            ShortcutCommand = commandFactory.CreateCommand(ShortcutExecute);
            AnalyzeCommand = commandFactory.CreateCommand(AnalyzeExecute);
            ChangeThemeCommand = commandFactory.CreateCommand(ChangeThemeExecute);
            PasswordManagerCommand = commandFactory.CreateCommand(PasswordManagerExecute);
            TestExplorerCommand = commandFactory.CreateCommand(TestExplorerExecute);

            // Dereferences the capabilities service without a null check, unlike the workspace
            // service below; both extensions must be known before NotifyWorkspaceItemAdded or the
            // availability scans can compare against them.
            mGlobalsExtension = mCapabilitiesService.GetSharedDesignerExtension();
            mEnvironmentExtension = mCapabilitiesService.GetEnvironmentExtension();
            if (mWorkspaceService != null)
            {
                mWorkspaceService.Subscription.SubscribeEvents(this);
            }

            mDesignerService.Subscription.SubscribeEvents(this);
            subscription.SubscribeEvents(this);
            selectionEventSubscription.SubscribeEvents(this);
            // Initialize runs before the handler is attached, so the resizer is set up before
            // OnWindowStateChanged is subscribed to its state changes.
            WindowResizer.Initialize();
            WindowResizer.WindowStateChanged += OnWindowStateChanged;

            // Hooks the debugger only when one was injected; the handler is the single place that
            // refreshes the debugger-dependent labels and visibilities.
            if (DebuggerService != null)
            {
                DebuggerService.StateChanged += DebuggerService_StateChanged;
            }
        }

        #endregion

        #region IWorkspaceSelectionEvents

        /// <summary>
        /// Ignores the selected item itself and only re-raises the properties that read the current
        /// selection from the workspace service, so each binding re-reads it on notification.
        /// </summary>
        public void NotifyWorkspaceSelectionChanged(IWorkspaceItem item)
        {
            RaisePropertyChanged("AddApplicationMethodVisibility");
            RaisePropertyChanged("AddApplicationWinFormVisibility");
            RaisePropertyChanged("AddContainerItemsVisibility");
            RaisePropertyChanged("ApplicationMethodText");
            RaisePropertyChanged("ApplicationFormText");
        }
        #endregion

        #region IWorkspaceEvents Implementation

        /// <summary>
        /// Switches the menu into workspace mode as soon as opening starts. For
        /// "D:\bots\Invoices.wsp" the caption becomes "Invoices" and the directory "D:\bots". The
        /// availability scans then read the file index to decide whether the add-globals and
        /// add-overrides entries should still be offered.
        /// </summary>
        public void NotifyWorkspaceOpening(string workspace)
        {
            Caption = Path.GetFileNameWithoutExtension(workspace);
            WorkspaceVisibility = Visibility.Visible;
            NoWorkspaceVisibility = Visibility.Collapsed;
            WorkspaceDirectory = Path.GetDirectoryName(workspace);
            UpdateCommands();
            UpdateGlobalContainerAvailability();
            UpdateEnvironmentOverridesAvailability();
        }

        /// <summary>
        /// Refreshes again when opening finishes, so commands gated by IsWorkspaceManagementState,
        /// which refuse while the workspace service reports Opening, are re-queried.
        /// </summary>
        public void NotifyWorkspaceOpened(string workspace)
        {
            UpdateCommands();
        }

        /// <summary>
        /// Always returns true, so the menu never vetoes a workspace close.
        /// </summary>
        public bool NotifyWorkspaceClosing(string workspace)
        {
            return true;
        }

        public void NotifyWorkspaceClosingCancelled(string workspace)
        {
        }

        /// <summary>
        /// Reverses NotifyWorkspaceOpening: a null caption resets the title to the bare product
        /// name, the no-workspace panel shows again, and UpdateCommands refreshes the mirrored
        /// flags. GlobalContainerAvailable and EnvironmentOverridesAvailable keep their last values
        /// until the next opening rescans.
        /// </summary>
        public void NotifyWorkspaceClosed(string workspace)
        {
            Caption = null;
            WorkspaceVisibility = Visibility.Collapsed;
            NoWorkspaceVisibility = Visibility.Visible;
            WorkspaceDirectory = null;
            UpdateCommands();
        }

        /// <summary>
        /// Only the title changes. For "Orders.wsp" renamed to "Sales.wsp" the caption becomes
        /// "Sales"; WorkspaceDirectory keeps its earlier value.
        /// </summary>
        public void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace)
        {
            Caption = Path.GetFileNameWithoutExtension(newWorkspace);
        }

        /// <summary>
        /// Folders are ignored. A file triggers a full index rescan only when its extension matches
        /// one of the two special extensions; any other file leaves both availability flags as they
        /// are.
        /// </summary>
        public void NotifyWorkspaceItemAdded(string path, ItemType type)
        {
            if (type != ItemType.File)
            {
                return;
            }

            var extension = Path.GetExtension(path);
            if (extension.Equals(mGlobalsExtension, StringComparison.OrdinalIgnoreCase))
            {
                this.UpdateGlobalContainerAvailability();
            }
            else if (extension.Equals(mEnvironmentExtension, StringComparison.OrdinalIgnoreCase))
            {
                this.UpdateEnvironmentOverridesAvailability();
            }
        }

        /// <summary>
        /// Renames and deletions do nothing here, so the availability flags are recalculated only
        /// by a later workspace opening or by adding another file with a matching extension.
        /// </summary>
        public void NotifyWorkspaceItemRenamed(string oldPath, string newPath, ItemType type)
        {
        }

        public void NotifyWorkspaceItemDeleted(string path, ItemType type)
        {
        }
        #endregion

        #region IDesignerEvents Implementation

        /// <summary>
        /// An empty or null new file name means no designer is active: the designer menu is hidden
        /// and both Save and Close labels are cleared. Otherwise the labels are rebuilt for the new
        /// designer. In both cases commands are re-queried, because TestAutomationCanExecute
        /// depends on the active designer.
        /// </summary>
        public void NotifyActiveDesignerChanged(string oldFileName, string newFileName)
        {
            if (string.IsNullOrEmpty(newFileName))
            {
                DesignerVisibility = Visibility.Collapsed;
                SaveDesignerFileName = string.Empty;
                CloseDesignerFileName = string.Empty;
            }
            else
            {
                UpdateDesigner(newFileName);
            }

            UpdateCommands();
        }

        public void NotifyDesignerOpening(string fileName, bool isReadOnly, bool activate)
        {
        }

        /// <summary>
        /// Builds the labels as soon as a designer opens, even if NotifyActiveDesignerChanged
        /// follows for the same file.
        /// </summary>
        public void NotifyDesignerOpened(string fileName, bool isReadOnly, bool activate)
        {
            UpdateDesigner(fileName);
            UpdateCommands();
        }

        /// <summary>
        /// Always allows the close, so this view model never blocks a designer from closing.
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
        #endregion

        #region IStartupEvents Implementation

        /// <summary>
        /// Runs once the main window exists and sets the Maximize and Restore buttons from its
        /// actual state. For example, a window that starts Maximized shows Restore and hides
        /// Maximize. The theme name is raised here because CurrentTheme otherwise has no
        /// notification.
        /// </summary>
        public void NotifyLoaded()
        {
            var mainWindow = mWindowManagementService.GetMainWindow();
            RestoreWindowVisible = mainWindow.WindowState == WindowState.Maximized ? Visibility.Visible : Visibility.Collapsed;
            MaximizeWindowVisible = mainWindow.WindowState == WindowState.Maximized ? Visibility.Collapsed : Visibility.Visible;
            UpdateCommands();
            RaisePropertyChanged("CurrentTheme");
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Raises every property derived from the debugger state. StopVisibility also drives
        /// StopCanExecute, but command enablement is re-queried only when WPF's CommandManager next
        /// suggests it.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void DebuggerService_StateChanged(object sender, DebuggerStateChangeEventArg e)
        {
            RaisePropertyChanged("RunContinueText");
            RaisePropertyChanged("TestAutomationVisibility");
            RaisePropertyChanged("StopVisibility");
            RaisePropertyChanged("RunAllWithoutDebuggerVisibility");
            RaisePropertyChanged("ThemeVisibility");
        }

        #endregion

        #region Command Implementations

        protected internal void OpenWorkspaceExecute(object parameter)
        {
            mWorkspaceService.Open();
        }

        /// <summary>
        /// Open, rename, upgrade, create and quick start all share IsWorkspaceManagementState, so
        /// all five are disabled while a workspace is opening or the debugger is not Idle.
        /// </summary>
        protected internal bool OpenWorkspaceCanExecute(object parameter)
        {
            return IsWorkspaceManagementState();
        }

        protected internal void RenameWorkspaceExecute(object parameter)
        {
            mWorkspaceService.RenameWorkspace();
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
        /// Reopens the workspace only when the upgrade reports success and that a migration
        /// actually happened; a successful run with nothing migrated leaves the current workspace
        /// in place.
        /// </summary>
        protected internal void UpgradeLegacyProjectExecute(object parameter)
        {
            string workspace;
            bool migrated;
            if (mLegacyUpgradeService.PerformUpgrade(out workspace, out migrated) && migrated)
            {
                this.mWorkspaceService.Open(workspace);
            }
        }

        /// <summary>
        /// Expects an object array of exactly three values in the order AddType,
        /// AddToContainerType, AddToSystemFolderType, for example { AddType.Automation,
        /// AddToContainerType.Add, AddToSystemFolderType.DoNotAdd }. A null parameter disables the
        /// command instead of throwing, a non-array or a wrong length throws ArgumentException, and
        /// values of the wrong enum type fail at the unboxing casts.
        /// </summary>
        protected internal bool AddItemCanExecute(object parameter)
        {
            if (parameter == null)
            {
                return false;
            }

            var values = parameter as object[];
            if (values == null)
            {
                throw new ArgumentException(string.Format("{0} must be of {1} type.", "parameter", typeof(object[])));
            }

            if (values.Length != 3)
            {
                throw new ArgumentException("parameter must be an object array with 3 elements");
            }

            return mWorkspaceItemCreator.CanAddWorkspaceItem((AddType)values[0], (AddToContainerType)values[1], (AddToSystemFolderType)values[2]);
        }

        /// <summary>
        /// Works on whichever designer is active at execution time rather than on a parameter, and
        /// quietly does nothing when no designer is active.
        /// </summary>
        protected internal void SaveDesignerExecute(object parameter)
        {
            var activeDesignerFileName = mDesignerService.GetActiveFileName();
            if (string.IsNullOrEmpty(activeDesignerFileName))
            {
                return;
            }

            mDesignerService.Save(activeDesignerFileName);
        }

        /// <summary>
        /// Same lookup as Save; the close request passes true along with the active designer's file
        /// name.
        /// </summary>
        protected internal void CloseDesignerExecute(object parameter)
        {
            var activeDesignerFileName = mDesignerService.GetActiveFileName();
            if (string.IsNullOrEmpty(activeDesignerFileName))
            {
                return;
            }

            mDesignerService.Close(activeDesignerFileName, true);
        }

        /// <summary>
        /// Checks for a project id before deploying and reports an error message instead of
        /// deploying when it is blank or whitespace.
        /// </summary>
        protected internal void DeployProjectExecute(object parameter)
        {
            if (string.IsNullOrWhiteSpace(mProjectInformationService.ProjectId))
            {
                mMessageService.ShowError(ShellLoggerConsts.SHELL, null, "Unable to deploy project: No Project ID found.");
                return;
            }

            mDeploymentService.Deploy();
        }

        /// <summary>
        /// Unlike the run commands, deployment is also allowed in the debugger's Error state; a
        /// missing debugger service counts as allowed.
        /// </summary>
        protected internal bool DeployProjectCanExecute(object parameter)
        {
            return DebuggerService == null || DebuggerService.State == DebuggerState.Idle || DebuggerService.State == DebuggerState.Error;
        }

        protected internal void DebuggerViewExecute(object parameter)
        {
            mDebuggerToolsDisplayService.ShowDebuggerToolsView();
        }

        /// <summary>
        /// Tied to WorkspaceVisibility, so the debugger tools view and the native control explorer
        /// are available only while a workspace is shown.
        /// </summary>
        protected internal bool DebuggerViewCanExecute(object arg)
        {
            return WorkspaceVisibility == System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Resolves the UI connectors view service from the provider on each call instead of
        /// holding it as a field.
        /// </summary>
        protected internal void NativeControlExplorerExecute(object parameter)
        {
            var uiConnectorsViewService = base.ServiceProvider.GetInstance<IUIConnectorsViewService>();
            uiConnectorsViewService.ShowNativeControlExplorer();
        }

        protected internal bool NativeControlExplorerCanExecute(object arg)
        {
            return WorkspaceVisibility == System.Windows.Visibility.Visible;
        }

        protected internal void AboutExecute(object parameter)
        {
            mDialogService.ShowDialog<AboutWindow>();
        }

        /// <summary>
        /// Checks only that the parameter is a three-element array; the third value is validated by
        /// AddItemCanExecute but not used here, and the file name created by AddWorkspaceItem is
        /// discarded.
        /// </summary>
        protected internal void AddItemExecute(object parameter)
        {
            var values = parameter as object[];
            if (values == null || values.Length != 3)
            {
                throw new ArgumentException(string.Format("Invalid argument: {0}", parameter));
            }

            var addType = (AddType)values[0];
            var addToContainerType = (AddToContainerType)values[1];

            string fileName;
            mWorkspaceItemCreator.AddWorkspaceItem(addType, addToContainerType, out fileName);
        }

        /// <summary>
        /// Each window action is followed by UpdateCommands, so Maximize and Restore, whose
        /// CanExecute reads the main window state, are re-queried after the state changes.
        /// </summary>
        protected internal void MaximizeExecute(object parameter)
        {
            mMainWindowService.Maximize();
            UpdateCommands();
        }

        protected internal void MinimizeExecute(object parameter)
        {
            mMainWindowService.Minimize();
            UpdateCommands();
        }

        protected internal void RestoreExecute(object parameter)
        {
            mMainWindowService.Restore();
            UpdateCommands();
        }

        /// <summary>
        /// While the debugger is not Idle, the user must confirm stopping first; declining aborts
        /// the exit. The main window closes only when the workspace service's Close returns true.
        /// </summary>
        protected internal void ExitExecute(object parameter)
        {
            if (DebuggerService.State != DebuggerState.Idle && !mMessageService.ShowMessageConfirmation("Are you sure you want to stop debugging?", CAPTION))
            {
                return;
            }

            var projectOpen = mWorkspaceService.Close();
            if (projectOpen)
            {
                mMainWindowService.Close();
            }
        }

        /// <summary>
        /// The create and quick-start commands both go through the workspace creator dialog and
        /// differ only in which creation method they call.
        /// </summary>
        protected internal void CreateNewProjectExecute(object parameter)
        {
            mWorkspaceCreatorDialog.CreateDefaultWorkspace();
        }

        protected internal bool CreateNewProjectCanExecute(object parameter)
        {
            return IsWorkspaceManagementState();
        }

        protected internal void QuickStartExecute(object parameter)
        {
            mWorkspaceCreatorDialog.CreateWizardWorkspace();
        }

        protected internal bool QuickStartCanExecute(object parameter)
        {
            return IsWorkspaceManagementState();
        }

        /// <summary>
        /// Detaches the window-state handler when the view unloads; the workspace, designer,
        /// startup, selection and debugger subscriptions made in the constructor stay in place.
        /// </summary>
        protected internal void UnloadExecute(object parameter)
        {
            WindowResizer.WindowStateChanged -= OnWindowStateChanged;
        }

        /// <summary>
        /// Step into, out and over are enabled only in the Break state; the Execute methods call
        /// the debugger without re-checking it.
        /// </summary>
        protected internal bool StepIntoCanExecute(object parameter)
        {
            return DebuggerService != null && DebuggerService.State == DebuggerState.Break;
        }

        protected internal void StepIntoExecute(object parameter)
        {
            DebuggerService.StepInto();
        }

        protected internal bool StepOutCanExecute(object parameter)
        {
            return DebuggerService != null && DebuggerService.State == DebuggerState.Break;
        }

        protected internal void StepOutExecute(object parameter)
        {
            DebuggerService.StepOut();
        }

        protected internal bool StepOverCanExecute(object parameter)
        {
            return DebuggerService != null && DebuggerService.State == DebuggerState.Break;
        }

        protected internal void StepOverExecute(object parameter)
        {
            DebuggerService.StepOver();
        }

        /// <summary>
        /// Stepping back additionally requires the debugger to report StepBackSupported.
        /// </summary>
        protected internal bool StepBackCanExecute(object parameter)
        {
            return DebuggerService != null && DebuggerService.State == DebuggerState.Break && DebuggerService.StepBackSupported;
        }

        protected internal void StepBackExecute(object parameter)
        {
            DebuggerService.StepBack();
        }

        /// <summary>
        /// Enabled in the two states RunContinueExecute handles. Idle starts a run that stops at
        /// breakpoints, Break resumes, and any other state reaching Execute throws
        /// ApplicationException naming the state.
        /// </summary>
        protected internal bool RunContinueCanExecute(object parameter)
        {
            return DebuggerService != null && (DebuggerService.State == DebuggerState.Idle || DebuggerService.State == DebuggerState.Break);
        }

        protected internal void RunContinueExecute(object parameter)
        {
            switch (DebuggerService.State)
            {
                case DebuggerState.Idle:
                    {
                        DebuggerService.Start(waitForBreakpoint: true);
                        break;
                    }

                case DebuggerState.Break:
                    {
                        DebuggerService.Resume();
                        break;
                    }

                default:
                    throw new ApplicationException(string.Format("{0} is in invalid state: {1}", "DebuggerService", DebuggerService.State));
            }
        }

        /// <summary>
        /// Starts the same run as Run all but with waitForBreakpoint false; its CanExecute allows
        /// only the Idle state.
        /// </summary>
        protected internal void RunWithoutDebuggerExecute(object parameter)
        {
            DebuggerService.Start(waitForBreakpoint: false);
        }

        protected internal bool RunWithoutDebuggerCanExecute(object parameter)
        {
            return DebuggerService != null && DebuggerService.State == DebuggerState.Idle;
        }

        /// <summary>
        /// Each test must pass: debugger Idle, an active designer in the designer index, a
        /// non-empty active file name, and testing support for that file. For example, an Idle
        /// debugger with no designer open disables both test commands.
        /// </summary>
        protected internal bool TestAutomationCanExecute(object parameter)
        {
            if (DebuggerService == null || DebuggerService.State != DebuggerState.Idle)
            {
                return false;
            }

            var designer = mDesignerIndexService.GetActiveDesigner();
            if (designer == null)
            {
                return false;
            }

            var activeDesignerFileName = mDesignerService.GetActiveFileName();
            if (string.IsNullOrEmpty(activeDesignerFileName))
            {
                return false;
            }

            return mCapabilitiesService.SupportsTesting(activeDesignerFileName);
        }

        /// <summary>
        /// Passes the active designer's id, which can be null, as the test environment id and
        /// enables the debugger.
        /// </summary>
        protected internal void TestAutomationExecute(object parameter)
        {
            DebuggerService.TestAutomation(testEnvironmentId: mDesignerIndexService.GetActiveDesigner()?.Id, enableDebugger: true);
        }

        /// <summary>
        /// Unlike the debugger variant, this one returns without starting a test when the active
        /// designer has no id.
        /// </summary>
        protected internal void TestAutomationWithoutDebuggerExecute(object parameter)
        {
            var testEnvironmentId = mDesignerIndexService.GetActiveDesigner()?.Id;

            if (string.IsNullOrEmpty(testEnvironmentId))
            {
                return;
            }

            DebuggerService.TestAutomation(testEnvironmentId: testEnvironmentId, enableDebugger: false);
        }

        protected internal void DeleteAllBreakPointsExecute(object obj)
        {
            mBreakpointsManagerService.RemoveAllBreakpoints();
        }

        protected internal void DisableAllBreakPointsExecute(object obj)
        {
            mBreakpointsManagerService.DisableAllBreakpoints();
        }

        /// <summary>
        /// Reads StopVisibility, so Stop is enabled exactly when the debugger exists and is not
        /// Idle.
        /// </summary>
        protected internal bool StopCanExecute(object arg)
        {
            return StopVisibility == System.Windows.Visibility.Visible;
        }

        protected internal void StopExecute(object parameter)
        {
            DebuggerService.Stop();
        }

        protected internal void OptionsExecute(object parameter)
        {
            mDialogService.ShowDialog<OptionsWindow, bool>(null);
        }

        /// <summary>
        /// Shows the debugger tools view before running the analysis.
        /// </summary>
        protected internal void AnalyzeExecute(object parameter)
        {
            mDebuggerToolsDisplayService.ShowDebuggerToolsView();
            mProjectAnalysisService.Analyze();
        }

        /// <summary>
        /// Accepts only a ThemeType value: null throws ArgumentNullException and any other type
        /// throws ArgumentException naming the received type.
        /// </summary>
        protected internal void ChangeThemeExecute(object parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            ThemeType theme;

            if (parameter is ThemeType)
            {
                theme = (ThemeType)parameter;
            }
            else
            {
                throw new ArgumentException(string.Format("Type {0} is not a valid theme type", parameter.GetType()));
            }

            mThemeService.ChangeTheme(theme);
        }

        protected internal void PasswordManagerExecute(object parameter)
        {
            mPasswordManagerDialogService.ShowPasswordManagerDialog();
        }

        protected internal void TestExplorerExecute(object parameter)
        {
            mWorkspaceUnitTestsService.OpenUnitTests();
        }

        /// <summary>
        /// Turns a designer file name into its tab caption through the tabs service resolved on
        /// each call. For a caption "Main" the labels become "Save Main" and "Close Main", and the
        /// designer menu is made visible.
        /// </summary>
        protected internal void UpdateDesigner(string fileName)
        {
            var tabService = base.ServiceProvider.GetInstance<IDesignerTabsService>();
            fileName = tabService.GetDesignerCaption(fileName);
            DesignerVisibility = Visibility.Visible;
            SaveDesignerFileName = "Save " + fileName;
            CloseDesignerFileName = "Close " + fileName;
        }

        /// <summary>
        /// Any parameter that is not an ApplicationShortcut, including null since the is test fails
        /// for null, throws ArgumentException before the shortcut service is called.
        /// </summary>
        protected internal void ShortcutExecute(object parameter)
        {
            if (parameter is ApplicationShortcut == false)
            {
                throw new ArgumentException($"Parameter of {typeof(ApplicationShortcut)} is expected");
            }

            mApplicationShortcutsService.OpenShortcut((ApplicationShortcut)parameter);
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Raises the names of the flags that mirror workspace and shell state and asks WPF's
        /// CommandManager to re-query CanExecute. Commands that listen to RequerySuggested refresh
        /// their enablement on that re-query instead of immediately.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void UpdateCommands()
        {
            RaisePropertyChanged("AddVisibility");
            RaisePropertyChanged("EditVisibility");
            RaisePropertyChanged("TestExplorerVisibility");
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Besides answering, this updates the button flags whenever the window is in the Normal
        /// state, so a re-query can move the title bar to showing Maximize. A Minimized or
        /// Maximized window returns false and leaves the flags unchanged; no main window also gives
        /// false through the null-conditional.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private bool MaximizeCanExecute(object arg)
        {
            bool result = Application.Current.MainWindow?.WindowState == WindowState.Normal;
            if (result)
            {
                MaximizeWindowVisible = Visibility.Visible;
                RestoreWindowVisible = Visibility.Collapsed;
            }

            return result;
        }

        /// <summary>
        /// Enabled only while the main window is Maximized; a missing window compares null with
        /// Maximized and gives false.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private bool RestoreCanExecute(object arg)
        {
            return Application.Current.MainWindow?.WindowState == WindowState.Maximized;
        }

        /// <summary>
        /// Toggles between Normal and Maximized by invoking the command objects directly, which
        /// does not consult their CanExecute. A Minimized window is left as it is.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void TitleDoubleClickExecute(object parameter)
        {
            if (Application.Current.MainWindow.WindowState == WindowState.Normal)
            {
                MaximizeCommand.Execute(parameter);
            }
            else if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
            {
                RestoreCommand.Execute(parameter);
            }
        }

        /// <summary>
        /// Marks a routed double-click on the menu as handled, which stops it from routing further
        /// up the element tree; parameters that are not RoutedEventArgs are ignored.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void MenuDoubleClickExecute(object parameter)
        {
            if (parameter != null)
            {
                RoutedEventArgs args = parameter as RoutedEventArgs;
                if (args != null)
                {
                    args.Handled = true;
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void HelpExecute(object obj)
        {
            OpenUrl(STUDIO_RUNTIME_HELP_URL);
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void CollaborationCenterExecute(object obj)
        {
            OpenUrl(COLLABORATION_CENTER_URL);
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void AskQuestionExecute(object obj)
        {
            OpenUrl(ASK_QUESTION_URL);
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void WhatsNewExecute(object obj)
        {
            OpenUrl(WHATS_NEW_URL);
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void RpaHomeExecute(object obj)
        {
            OpenUrl(RPA_HOME_URL);
        }

        /// <summary>
        /// Passes the address string to Process.Start and returns without waiting for whatever it
        /// launches.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void OpenUrl(string url)
        {
            System.Diagnostics.Process.Start(url);
        }

        /// <summary>
        /// Keeps exactly one of the Maximize and Restore buttons visible for Normal and Maximized
        /// states; Minimized falls through and leaves both flags as they were.
        /// </summary>
        private void OnWindowStateChanged(WindowState state)
        {
            switch (state)
            {
                case WindowState.Normal:
                    MaximizeWindowVisible = Visibility.Visible;
                    RestoreWindowVisible = Visibility.Collapsed;
                    break;
                case WindowState.Maximized:
                    MaximizeWindowVisible = Visibility.Collapsed;
                    RestoreWindowVisible = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Scans every indexed file rather than only the one that triggered the check, so the flag
        /// is true if any globals file exists. A null file list counts as none, and the
        /// Add-container entry is re-raised afterwards.
        /// </summary>
        private void UpdateGlobalContainerAvailability()
        {
            var files = mWorkspaceIndexService.GetAllFiles();
            this.GlobalContainerAvailable = files != null && files.Any(f => Path.GetExtension(f.Path).Equals(mGlobalsExtension, StringComparison.OrdinalIgnoreCase));

            RaisePropertyChanged("AddContainerVisibility");
        }

        /// <summary>
        /// Same scan as UpdateGlobalContainerAvailability, but against the environment extension
        /// and updating the Add environment overrides entry.
        /// </summary>
        private void UpdateEnvironmentOverridesAvailability()
        {
            var files = mWorkspaceIndexService.GetAllFiles();
            this.EnvironmentOverridesAvailable = files != null && files.Any(f => Path.GetExtension(f.Path).Equals(mEnvironmentExtension, StringComparison.OrdinalIgnoreCase));
            RaisePropertyChanged("AddEnvironmentOverridesVisibility");
        }

        /// <summary>
        /// Workspace-level actions are refused while a workspace is opening or the debugger is in
        /// any state other than Idle. Unlike the visibility getters, this reads DebuggerService
        /// without a null check.
        /// </summary>
        protected internal bool IsWorkspaceManagementState()
        {
            if (mWorkspaceService.State == WorkspaceState.Opening)
            {
                return false;
            }

            if (DebuggerService.State != DebuggerState.Idle)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Picks the path whose file type names the container: the container file registered for
        /// the item's path if there is one, else the parent's path when the parent is a container,
        /// else the item's own path. For example, a method inside a container folder uses the
        /// folder's path. The capabilities service then supplies the type label; the validator it
        /// also returns is unused.
        /// </summary>
        protected internal string GetContainerTypeLabel(IWorkspaceItem item)
        {
            var containerPath = item.Path;
            var containerFile = mWorkspaceContainerService.GetContainerFileByPath(containerPath);
            if (containerFile != null)
            {
                containerPath = containerFile.Path;
            }
            else if (item.Parent != null && item.Parent.IsContainer)
            {
                containerPath = item.Parent.Path;
            }

            string containerType;
            string containerValidator;
            mCapabilitiesService.GetFileTypeInfo(containerPath, out containerValidator, out containerType);

            return containerType;
        }
        
        /// <summary>
        /// Opens the buddy window through the buddy service; the command has no CanExecute gate,
        /// while IsEnabled reports the service's own flag separately.
        /// </summary>
        protected internal void BuddyExecute(object obj)
        {
            mBuddyUIService.ShowBuddyWindow();
        }
        #endregion
    }
}
