/*
 * Backs the runtime's main window and tray menu with bindable tooltip, icon and tray-visibility
 * state, and with commands to load, unload or exit, show the about box and start the diagnostics
 * tool. Package work is handed to the task runner, which calls the runtime controller. The
 * CanExecute checks read the controller's LoadedPackage and an exit-in-progress flag. The tray
 * service's VisibilityChanged event drives IsTrayIconVisible. The view model also registers itself
 * as IRuntimeSystemTrayUIService, so other services can hide the icon and restore it. The hotkey
 * and icon are set up only when LoadedCommand runs, and Dispose detaches the view model from the
 * tray service.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Input;
using RaltaRix.Updater;
using Torrovio.Core;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Core.UI.Windows;
using Torrovio.Deployment;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;
using Torrovio.Runtime.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.Logger;

namespace Torrovio.Runtime.ViewModels
{
    public class RuntimeViewModel : BindableBase, IRuntimeSystemTrayUIService, IDisposable
    {
        /// <summary>
        /// The application class also uses this as the product name in its fatal error texts.
        /// </summary>
        protected internal const string TORROVIO_TITLE = "Torrovio Robot Runtime";

        private readonly IMainWindowService mMainWindowService;
        private readonly ISelectionDialogService mSelectionDialogService;
        private readonly IMessageService mMessageService;
        private readonly ILogger mLogger;
        private readonly IRuntimeController mRuntimeController;
        /// <summary>
        /// Not readonly, so Dispose can clear it; a null value means the view model is already
        /// disposed.
        /// </summary>
        private IRuntimeSystemTrayService mRuntimeSystemTrayService;
        private readonly IDialogService mDialogService;
        private readonly ITaskRunner mTaskRunner;
        private readonly IApplicationInformation mApplicationInformation;
        private readonly IFileService mFileService;
        private readonly IProcessService mProcessService;

        public ICommand LoadedCommand { get; }
        public ICommand ExitCommand { get; }
        public ICommand UnloadCommand { get; }
        public ICommand AboutCommand { get; }
        public ICommand LoadCommand { get; }
        public ICommand ReportProblemCommand { get; }

        private string mToolTip = TORROVIO_TITLE;
        public string ToolTip
        {
            get
            {
                return mToolTip;
            }
            set
            {
                mToolTip = value;
                RaisePropertyChanged("ToolTip"); 
            }
        }

        private Icon mIcon;
        public Icon Icon
        {
            get
            {
                return mIcon;
            }
            set
            {
                mIcon = value;
                RaisePropertyChanged("Icon");
            }
        }

        /// <summary>
        /// Written both by the tray service's VisibilityChanged event and by
        /// HideSystemTrayIcon/RestoreSystemTrayIcon.
        /// </summary>
        private bool mIsTrayIconVisible;
        public bool IsTrayIconVisible
        {
            get
            {
                return mIsTrayIconVisible;
            }
            set
            {
                mIsTrayIconVisible = value;
                RaisePropertyChanged("IsTrayIconVisible");
            }
        }

        /// <summary>
        /// Every service and command stays null here, so only the tooltip binding works on an
        /// instance built this way.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public RuntimeViewModel()
        {
            ToolTip = "Test...";
        }


        public RuntimeViewModel(IDIContainer serviceContainer, ICommandFactory commandFactory, IMainWindowService mainWindowService, 
            ISelectionDialogService selectionDialogService, IMessageService messageService, ILogger logger, IRuntimeSystemTrayService runtimeSystemTrayService, IDialogService dialogService, ITaskRunner taskRunner, IApplicationInformation applicationInformation, IFileService fileService, IProcessService processService) : base(serviceContainer)
        {
            mMainWindowService = mainWindowService;
            mRuntimeController = ServiceProvider.GetInstance<IRuntimeController>();
            mSelectionDialogService = selectionDialogService;
            mMessageService = messageService;
            mLogger = logger;
            mRuntimeSystemTrayService = runtimeSystemTrayService;
            mDialogService = dialogService;
            mTaskRunner = taskRunner;
            mApplicationInformation = applicationInformation;
            mFileService = fileService;
            mProcessService = processService;
            LoadedCommand = commandFactory.CreateCommand(LoadedExecute);
            ExitCommand = commandFactory.CreateCommand(ExitExecute, ExitCanExecute);
            LoadCommand = commandFactory.CreateCommand(LoadExecute, LoadCanExecute);
            UnloadCommand = commandFactory.CreateCommand(UnloadExecute, UnloadCanExecute);
            AboutCommand = commandFactory.CreateCommand(AboutExecute);
            ReportProblemCommand = commandFactory.CreateCommand(ReportProblemExecute);
            // Dispose removes this subscription.
            mRuntimeSystemTrayService.VisibilityChanged += RuntimeTrayIconService_VisibilityChanged;
            // Allow services to resolve this viewmodel
            serviceContainer.AddSingleton<IRuntimeSystemTrayUIService>(() => this);
            serviceContainer.AddSingleton<IProductSearchPathService, ProductSearchPathService>();
        }

        protected internal void LoadedExecute(object obj)
        {
            RuntimeOptions options = ServiceProvider.GetInstance<RuntimeOptions>();
            // The controller is initialized with the RuntimeOptions instance resolved from the
            // container. Only after that is the tray hotkey registered and the icon fetched.
            mRuntimeController.Initialize(options);
            mRuntimeSystemTrayService.RegisterHotkey();
            Icon = mRuntimeSystemTrayService.GetIcon();

        }

        /// <summary>
        /// Volatile because it is set here, reset inside the task-runner callback and read by
        /// ExitCanExecute.
        /// </summary>
        private volatile bool mExitStarted;

        protected internal void ExitExecute(object parameter)
        {
            // Set first, so ExitCanExecute turns false and a second exit cannot start while the
            // unload is pending.
            mExitStarted = true;
            mRuntimeSystemTrayService.UnregisterHotkey();
            mLogger.LogInformation<RuntimeViewModel>(RuntimeLoggerConsts.RUNTIME, "Runtime exited by user request.");
            mTaskRunner.Run(() =>
            {
                // A false result means the unload was canceled: the window stays open and the flag
                // is cleared so Exit can be chosen again.
                if (mRuntimeController.UnloadPackage())
                {
                    mMainWindowService.Close();
                }
                else
                {
                    mExitStarted = false;
                    mLogger.LogInformation<RuntimeViewModel>(RuntimeLoggerConsts.RUNTIME, "Will not exit Runtime.  Package unload was canceled.");
                }
            });
        }

        protected internal bool ExitCanExecute(object parameter)
        {
            return !mExitStarted;
        }

        protected internal void LoadExecute(object parameter)
        {
            string packagePath = mSelectionDialogService.GetFileName("Select package file", string.Empty, DeploymentConsts.PACKAGE_EXTENSION);
            // A null, empty or whitespace path ends the command with nothing logged and nothing
            // loaded.
            if (string.IsNullOrWhiteSpace(packagePath))
            {
                return;
            }
            mLogger.LogDebug<RuntimeViewModel>(RuntimeLoggerConsts.RUNTIME, "Loading project runtime by user request for: " + packagePath);
            mTaskRunner.Run(() =>
            {
                mRuntimeController.LoadPackage(packagePath);
            });
        }

        protected internal bool LoadCanExecute(object parameter)
        {
            // Load and Unload are never enabled together: which one is enabled depends only on
            // whether LoadedPackage is null.
            return mRuntimeController.LoadedPackage == null;
        }

        protected internal void UnloadExecute(object parameter)
        {
            // Nothing is logged or unloaded unless the user confirms. Unlike ExitExecute, this
            // ignores the result of UnloadPackage.
            if (!mMessageService.ShowMessageConfirmation("Unload the currently loaded project?"))
            {
                return;
            }
            mLogger.LogDebug<RuntimeViewModel>(RuntimeLoggerConsts.RUNTIME, "Unloading project runtime by user request.");
            mTaskRunner.Run(() => mRuntimeController.UnloadPackage());
        }

        protected internal bool UnloadCanExecute(object parameter)
        {
            return mRuntimeController.LoadedPackage != null;
        }

        protected internal void RuntimeTrayIconService_VisibilityChanged(object sender, TrayIconVisibilityArgs args)
        {
            IsTrayIconVisible = args.Visible;
        }

        protected internal void AboutExecute(object parameter)
        {
            mDialogService.ShowDialog<AboutWindow, bool>(null);
        }

        protected internal void ReportProblemExecute(object parameter)
        {
            // The process lookup uses the bare module name, while the file check and the launch
            // use the name with .exe appended.
            const string MODULE_NAME = "Torrovio.Robot.Diagnostics";
            const string MODULE_EXE = MODULE_NAME + ".exe";
            // If any process with this name is already running, the command returns with no
            // message and no second launch.
            if (mProcessService.GetProcessesByName(MODULE_NAME).Any())
            {
                return;
            }
            // The tool is looked up in the application's own folder. If it is missing, the error
            // is both logged and shown to the user.
            string reportingToolPath = Path.Combine(mApplicationInformation.ApplicationPath, MODULE_EXE);
            if (!mFileService.FileExists(reportingToolPath))
            {
                string msg = $"Failed to find Robot Diagnostics Exe at:'{reportingToolPath}'";
                mLogger.LogError(RuntimeLoggerConsts.RUNTIME, msg);
                mMessageService.ShowError(msg);
                return;
            }
            string args = "Utility ProcessService --utilityName ReportProblem";
            mProcessService.StartProcess(reportingToolPath, args, new ProcessStartInformation
            {
                UseShellExecute = true,
                ShowWindow = false
            });
        }

        /// <summary>
        /// Holds the visibility saved by HideSystemTrayIcon. While it is null,
        /// RestoreSystemTrayIcon does nothing.
        /// </summary>
        private bool? mVisibility;

        public void HideSystemTrayIcon()
        {
            // Calling Hide twice overwrites the saved value: a visible icon is saved as true on
            // the first call, then as false on the second, so Restore keeps it hidden.
            mVisibility = IsTrayIconVisible;
            IsTrayIconVisible = false;
        }

        public void RestoreSystemTrayIcon()
        {
            if (mVisibility.HasValue && mVisibility.HasValue)
            {
                IsTrayIconVisible = mVisibility.Value;
                // Clearing the saved value turns any further Restore into a no-op until Hide runs
                // again.
                mVisibility = null;
            }
        }

        public void Dispose()
        {
            // The field is null after the first call, so any later Dispose call returns here.
            if (mRuntimeSystemTrayService == null)
            {
                return;
            }
            mRuntimeSystemTrayService.VisibilityChanged -= RuntimeTrayIconService_VisibilityChanged;
            mRuntimeSystemTrayService = null;
        }
    }
}
