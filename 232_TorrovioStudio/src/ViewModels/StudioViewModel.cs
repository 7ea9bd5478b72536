using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Shared.Extensions;
using Rectangle = System.Drawing.Rectangle;

namespace Torrovio.Studio.ViewModels
{
    /// <summary>
    /// Represents the ViewModel for the Shell region
    /// </summary>
    public class StudioViewModel : BindableBase, IWorkspaceEvents, ISettingsProvider
    {
        #region Fields
        /// <summary>
        /// The IWorkspaceService instance
        /// </summary>
        private readonly IWorkspaceService mWorkspaceService;

        /// <summary>
        /// An instance of the SettingsManagerInitialize
        /// </summary>
        private readonly ISettingsManagerInitializer mSettingsManagerInitializer;

        /// <summary>
        /// An instance of the SettingsManager
        /// </summary>
        private readonly ISettingsManager mSettingsManager;

        /// <summary>
        /// An instance of the logger
        /// </summary>
        private readonly ILogger mLogger;

        /// <summary>
        /// An instance of the WindowManagementService
        /// </summary>
        private readonly IWindowManagementService mWindowManagementService;

        /// <summary>
        /// An instance of the startup service.
        /// </summary>
        private readonly ISubscriberService<IStartupEvents> mSubscription;

        /// <summary>
        /// An instance of the safe invoker to call the UI
        /// </summary>
        private readonly ISafeInvoker mSafeInvoker;

        /// <summary>
        /// The application initialization service to initialize the service
        /// </summary>
        private readonly IApplicationInitializationService mApplicationInitializationService;

        /// <summary>
        /// The debugger service instance used to stop debugging
        /// </summary>
        private readonly IDebuggerService mDebuggerService;

        /// <summary>
        /// The message service used to show confirmation dialogs
        /// </summary>
        private readonly IMessageService mMessageService;
        #endregion

        #region Properties
        /// <summary>
        /// Gets and sets the private Title field
        /// </summary>
        private string mTitle = TORROVIO_TITLE;

        /// <summary>
        /// Gets and sets the main workspace visibility element
        /// </summary>
        private Visibility mWorkspaceVisibility = Visibility.Collapsed;

        /// <summary>
        /// Gets and sets the home page visibility
        /// </summary>
        private Visibility mHomePageVisibility;

        #endregion

        #region Constants
        /// <summary>
        /// The default title for the application
        /// </summary>
        protected internal const string TORROVIO_TITLE = "Torrovio Robot Studio";

        /// <summary>
        /// Main window string constant
        /// </summary>
        private const string MAIN_WINDOW = "MainWindow";

        /// <summary>
        /// The window's state resource name.
        /// </summary>
        private const string WINDOW_STATE = "WindowState";

        /// <summary>
        /// The resource name for the left coordinate
        /// </summary>
        private const string LEFT = "Left";

        /// <summary>
        /// The name for the top component of the window.
        /// </summary>
        private const string TOP = "Top";

        /// <summary>
        /// The name for the width component of the window.
        /// </summary>
        private const string WIDTH = "Width";

        /// <summary>
        /// The name of the height component of the window.
        /// </summary>
        private const string HEIGHT = "Height";

        #endregion

        #region Constructors
        /// <summary>
        /// Creates the StudioViewModel
        /// </summary>
        [ExcludeFromCodeCoverage]
        public StudioViewModel()
        {
            // The Title setter appends the app name, giving "Test... - Torrovio Robot Studio".
            this.Title = "Test...";
        }

        /// <summary>
        /// Parademetrized constructor
        /// </summary>
        /// <param name="serviceProvider">An IDIprovider holding services</param>
        /// <param name="commandFactory">A command factory instance for creating commands</param>
        /// <param name="workspaceService">The workspace service to subscribe for opening/closing solution events with</param>
        /// <param name="settingsManagerInitializer">Initializes the settings manager</param>
        /// <param name="settingsManager">Settings Manager instance</param>
        /// <param name="subscription">Subscribes to services.</param>
        /// <param name="windowManagementService">Manages windows.</param>
        /// <param name="safeInvoker"></param>
        /// <param name="logger">An instance of ILogger for logging shell messages with.</param> 
        public StudioViewModel(IDIProvider serviceProvider, ICommandFactory commandFactory, IWorkspaceService workspaceService,
            ISettingsManagerInitializer settingsManagerInitializer, ISettingsManager settingsManager, ILogger logger, IWindowManagementService windowManagementService, ISubscriberService<IStartupEvents> subscription, ISafeInvoker safeInvoker, IApplicationInitializationService applicationInitializationService, IDebuggerService debuggerService, IMessageService messageService)
            : base(serviceProvider)
        {
            mWorkspaceService = workspaceService;
            mSettingsManagerInitializer = settingsManagerInitializer;
            mSettingsManager = settingsManager;
            mLogger = logger;
            mWindowManagementService = windowManagementService;
            mSubscription = subscription;
            mSafeInvoker = safeInvoker;
            mApplicationInitializationService = applicationInitializationService;
            mDebuggerService = debuggerService;

            // Setup commands
            ClosingCommand = commandFactory.CreateCommand(ClosingExecute);
            InitializedCommand = commandFactory.CreateCommand(InitializedExecute);

            ShownCommand = commandFactory.CreateCommand(ShownExecute);
            
            // Subscription for workspace events
            mWorkspaceService.Subscription.SubscribeEvents(this);
            mMessageService = messageService;
        }
        #endregion

        #region Bindable Properties
        /// <summary>
        /// Gets the Closing event and command
        /// </summary>
        public ICommand ClosingCommand { get; private set; }

        /// <summary>
        /// Gets the Initialized command
        /// </summary>
        public ICommand InitializedCommand { get; private set; }

        /// <summary>
        /// Gets the command executed when the window is shown
        /// </summary>
        public ICommand ShownCommand { get; }

        /// <summary>
        /// Gets the visibility of the main Shell workspace grid
        /// </summary>
        [ExcludeFromCodeCoverage]
        public Visibility WorkspaceVisibility
        {
            get
            {
                return mWorkspaceVisibility;
            }
            set
            {
                mWorkspaceVisibility = value;
                RaisePropertyChanged(nameof(WorkspaceVisibility));
            }
        }

        /// <summary>
        /// Gets the initial homepage visibility
        /// </summary>
        [ExcludeFromCodeCoverage]
        public Visibility HomePageVisibility
        {
            get
            {
                return mHomePageVisibility;
            }
            set
            {
                mHomePageVisibility = value;
                RaisePropertyChanged(nameof(HomePageVisibility));
            }
        }

        /// <summary>
        /// Gets and sets the title of the window.
        /// </summary>
        public string Title
        {
            get
            {
                return mTitle;
            }
            set
            {
                // Null or empty shows only the app name. Otherwise the workspace name comes first,
                // for example "Cell - Torrovio Robot Studio".
                if(string.IsNullOrEmpty(value))
                {
                    mTitle = TORROVIO_TITLE;
                }
                else
                {
                    mTitle = value + " - " + TORROVIO_TITLE;
                }
                RaisePropertyChanged(nameof(Title));
            }
        }

        #endregion

        #region ISettingsProvider Members
        /// <summary>
        /// Gets the MainWindow constant
        /// </summary>
        public string Name => MAIN_WINDOW;

        /// <summary>
        /// Returns the settings of the window where the key is the name of the value and the value is the property.
        /// </summary>
        /// <returns>A dictionary containing the settings of the window.</returns>
        public System.Collections.Generic.IDictionary<string, object> GetSettings()
        {
            // Keys are WindowState, Left, Top, Width and Height. UpdateSettings reads back the
            // same keys.
            System.Collections.Generic.Dictionary<string, object> settings = new System.Collections.Generic.Dictionary<string, object>();
            Window window = mWindowManagementService.GetMainWindow();
            // A minimized window is stored as Maximized, so the next start does not open
            // minimized.
            settings[WINDOW_STATE] = (window.WindowState == WindowState.Minimized) ? WindowState.Maximized : window.WindowState;
            // Live bounds are used only in Normal state. Otherwise RestoreBounds keeps the
            // normal-size rectangle. For example, a maximized window stores its earlier
            // 100,100,800,600 and not the full screen.
            if (window.WindowState == WindowState.Normal)
            {
                settings[LEFT] = window.Left;
                settings[TOP] = window.Top;
                settings[WIDTH] = window.Width;
                settings[HEIGHT] = window.Height;
            }
            else
            {
                System.Windows.Rect restoreBounds = (window.RestoreBounds);
                settings[LEFT] = restoreBounds.Left;
                settings[TOP] = restoreBounds.Top;
                settings[WIDTH] = restoreBounds.Width;
                settings[HEIGHT] = restoreBounds.Height;
            }
            return settings;
        }
        #endregion

        #region IWorkspace Service implementations
        /// <summary>
        /// Shell reacts to this call to start and grab a new project space
        /// </summary>
        /// <param name="workspace">Path name to the new workspace</param>
        public void NotifyWorkspaceOpening(string workspace)
        {
            // Notification that a new project is about to open, update the title with the new workspace path
            Title = Path.GetFileNameWithoutExtension(workspace);
            // Opening swaps the home page for the workspace grid. NotifyWorkspaceClosed swaps them
            // back.
            HomePageVisibility = Visibility.Collapsed;
            WorkspaceVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Notifies Workspace has opened.
        /// </summary>
        /// <param name="workspace"></param>
        public void NotifyWorkspaceOpened(string workspace)
        {
            // Keep the title and update the title with the new workspace path
            Title = Path.GetFileNameWithoutExtension(workspace);
        }

        /// <summary>
        /// Notifies WorkspaceClosing event and requests confirmation whether to proceed or not.
        /// </summary>
        /// <param name="workspace"></param>
        public bool NotifyWorkspaceClosing(string workspace)
        {
            // The shell never blocks a workspace close.
            return true;
        }

        /// <summary>
        /// Notifies workspace closing cancelled.
        /// </summary>
        /// <param name="workspace"></param>
        public void NotifyWorkspaceClosingCancelled(string workspace)
        {
            // No action to do - just a notification a workspace was not closed to abort other tasks
        }

        /// <summary>
        /// Notifies workspace is closed.
        /// </summary>
        /// <param name="workspace"></param>
        public void NotifyWorkspaceClosed(string workspace)
        {
            // A null title resets the window title to the app name alone.
            Title = null;
            HomePageVisibility = Visibility.Visible;
            WorkspaceVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Notifies workspace has been renamed.
        /// </summary>
        /// <param name="oldWorkspace"></param>
        /// <param name="newWorkspace"></param>
        public void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace)
        {
            //update title
            Title = Path.GetFileNameWithoutExtension(newWorkspace);
        }

        /// <summary>
        /// Notifies workspace item added.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="type"></param>
        public void NotifyWorkspaceItemAdded(string path, Workspace.Models.ItemType type)
        {
            // Not used by shell.
        }

        /// <summary>
        /// Notifies workspace item renamed.
        /// </summary>
        /// <param name="oldPath"></param>
        /// <param name="newPath"></param>
        /// <param name="type"></param>
        public void NotifyWorkspaceItemRenamed(string oldPath, string newPath, Workspace.Models.ItemType type)
        {
            // Not used by shell.
        }

        /// <summary>
        /// Notifies workspace item deleted.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="type"></param>
        public void NotifyWorkspaceItemDeleted(string path, Workspace.Models.ItemType type)
        {
            // Not used by shell.
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Executes when the app closes
        /// </summary>
        /// <param name="parameter"></param>
        protected internal void ClosingExecute(object parameter)
        {
            // The parameter must be the CancelEventArgs of the window Closing event. Setting
            // Cancel keeps the window open.
            if(!(parameter is CancelEventArgs args))
            {
                throw new ArgumentException("args");
            }

            // The debug check runs first, so a declined confirmation cancels the close before
            // settings are saved or the workspace is closed. The settings are saved before the
            // workspace close is tried, so they are written even if that close does not go
            // through. NotifyShuttingDown runs only when Close returns true.
            if(mDebuggerService.State != Exports.DebuggerState.Inactive)
            {
                if(!mMessageService.ShowMessageConfirmation("Are you sure you want to stop debugging?", StudioViewModel.TORROVIO_TITLE))
                {
                    args.Cancel = true;
                    return;
                }
            }

            // Save the current settings
            mSettingsManager.Save();

            // Close the current workspace
            if (mWorkspaceService.Close())
            {
                // Notify all services that it is time to shut-down if we are closing the app, or if we are canceling
                // we will not notify.
                mWorkspaceService.NotifyShuttingDown();
            }
            else
            {
                args.Cancel = true;
            }
        }

        /// <summary>
        /// Executes when the Shell has been initialized
        /// </summary>
        /// <param name="parameter"></param>
        protected internal void InitializedExecute(object parameter)
        {
            // The settings manager must be initialized before UpdateSettings registers this
            // provider and reads its stored values. Subscribers are told the app is loaded only
            // after the window has been placed.
            mSettingsManagerInitializer.Initialize();

            // Update the window settings
            UpdateSettings();

            mSubscription.Subscribers.ForEach(s => s.NotifyLoaded(), false);
        }

        /// <summary>
        /// Executes when the parent window is shown.
        /// </summary>
        /// <param name="parameter"></param>
        protected internal void ShownExecute(object parameter)
        {
            // The start notification goes through the safe invoker, not a direct call, and runs
            // only when the window is shown.
            mSafeInvoker.InvokeAction(() => {mApplicationInitializationService.NotifyStarted();});
        }

        /// <summary>
        /// Updates the settings of the window.
        /// </summary>
        protected internal void UpdateSettings()
        {
            // The settings come back under this provider's Name, "MainWindow". Null means nothing
            // was stored, so the first run opens maximized.
            System.Collections.Generic.IDictionary<string, object> settings = mSettingsManager.RegisterProvider(this);
            Window window = mWindowManagementService.GetMainWindow();
            // No settings retrieved - Window has never been used on this machine
            if (settings == null)
            {
                window.WindowState = WindowState.Maximized;
                return;
            }

            // All four bounds keys must be present, or the placement is left alone.
            // Convert.ToInt32 accepts whatever numeric type was stored and rounds doubles, so
            // 100.6 becomes 101.
            if (settings.ContainsKey(LEFT) && settings.ContainsKey(TOP) && settings.ContainsKey(WIDTH) && settings.ContainsKey(HEIGHT))
            {
                // Retrive the restored position and size
                Rectangle restored = new Rectangle(Convert.ToInt32(settings[LEFT]), Convert.ToInt32(settings[TOP]), Convert.ToInt32(settings[WIDTH]), Convert.ToInt32(settings[HEIGHT]));

                //Bound window position to within visible screens
                if (GetScreenRectangle().IntersectsWith(restored))
                {
                    // Bounds are applied only if they overlap the virtual desktop. For example,
                    // 3000,100,800,600 on a single 0,0,1920,1080 screen is ignored and the default
                    // placement stays.
                    window.Left = restored.Left;
                    window.Top = restored.Top;
                    window.Width = restored.Width;
                    window.Height = restored.Height;
                }
            }

            // WindowState is accepted as the enum, a long, or a name string such as "Maximized".
            // Any other type, or an unparsable string, is logged and leaves the state unchanged.
            if (settings.ContainsKey(WINDOW_STATE))
            {
                if (settings[WINDOW_STATE] is WindowState)
                {
                    window.WindowState = (WindowState)settings[WINDOW_STATE];
                    return;
                }
                else if (settings[WINDOW_STATE] is long)
                {
                    // Convert.ToInt32 throws OverflowException if the stored long is outside the
                    // int range.
                    window.WindowState = (WindowState)Convert.ToInt32(settings[WINDOW_STATE]);
                    return;
                }
                else if (settings[WINDOW_STATE] is string && Enum.TryParse((string)settings[WINDOW_STATE], out WindowState state))
                {
                    window.WindowState = state;
                    return;
                }

                mLogger.LogError<StudioViewModel>(ShellLoggerConsts.SHELL, "Error: invalid type for WindowState setting");
            }
        }

        /// <summary>
        /// Gets the bounding rectangle for the entire desktop.
        /// </summary>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        protected virtual Rectangle GetScreenRectangle()
        {
            // The virtual screen spans every monitor. Left and Top are negative when a monitor
            // lies left of or above the primary one, and the casts truncate fractions.
            return new Rectangle((int)SystemParameters.VirtualScreenLeft, (int)SystemParameters.VirtualScreenTop,
                (int)SystemParameters.VirtualScreenWidth, (int)SystemParameters.VirtualScreenHeight);
        }
        #endregion
    }
}
