/*
 * Starts the runtime application. Command-line arguments are parsed into RuntimeOptions, services
 * are registered in the DI container, the single-instance check runs, and the main window is
 * resolved and shown. A parse failure or a missing window shuts down with a negative exit code,
 * and a second instance shows an error and shuts down. OnExit unloads any package, disposes the
 * container and marks the runtime stopped. DisplayFatalError logs through the container's logger,
 * or through Trace if none is available, then shows a message box unless NoUI is set; the
 * unhandled-exception handler calls it too. RuntimeProgram.Main runs the application inside a
 * product assembly resolver.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using CommandLine;
using RaltaRix.Updater;
using Torrovio.Core;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Windows;
using Torrovio.Deployment;
using Torrovio.RaltaRix.Services;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;
using Torrovio.Runtime.Services;
using Torrovio.Runtime.UI.Windows;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.Logger;
using Torrovio.Updater.TypeManagement;
using Application = System.Windows.Application;

namespace Torrovio.Runtime
{
    [ExcludeFromCodeCoverage]
    public partial class App : Application
    {
        /// <summary>
        /// OnExit disposes the container and sets it to null, which is why DisplayFatalError
        /// reaches it only through null-conditional calls.
        /// </summary>
        private IDIContainer mContainer = new DIContainer();
        private RuntimeOptions mRuntimeOptions;
        private IRegistrationService<RuntimeOptions> mRegistrationService;
        private IRuntimeLifetimeManager mRuntimeLifetimeManager;
        private IRuntimeSplashScreenService mRuntimeSplashScreenService;
        /// <summary>
        /// Set only after the window is shown. Before that, unhandled exceptions get an OK-only box
        /// instead of a Yes/No choice.
        /// </summary>
        private bool mInitialized;

        /// <summary>
        /// {0} is filled with RuntimeViewModel.TORROVIO_TITLE.
        /// </summary>
        const string TERMINATE = "{0} will terminate.";
        const string MAIN_WINDOW_ERROR = "Failed to create main application window. " + TERMINATE;
        /// <summary>
        /// {0} takes the title and {1} the exception message.
        /// </summary>
        const string UNHANDLED_EXCEPTION = "Unhandled exception has occurred that may cause the application to become unstable. Terminate {0}?\r\n\r\n{1}";
        const string SINGLE_COPY_ERROR = "Only single copy of Runtime can be started.";

        public App()
        {
            // WinForms requires the text rendering default to be set before any WinForms window is
            // created, so it is set in the constructor.
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            System.Windows.Forms.Application.EnableVisualStyles();

            // Attached in the constructor so that exceptions raised during OnStartup are also
            // caught.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // This must be done before calling the base to make sure the options are available for other services
            Parser parser = new Parser(settings =>
            {
                // Option names match regardless of case, and the parser adds no automatic version
                // option.
                settings.CaseSensitive = false;
                settings.AutoVersion = false;
            });
            // On success the options are stored and a relative package path is made absolute
            // against the current directory; a whitespace path becomes null. On failure LogErrors
            // shuts down and mRuntimeOptions stays null.
            parser.ParseArguments<RuntimeOptions>(e.Args)
            .WithParsed(options =>
            {
                // Make sure that the package path is always fully qualified so that product version can be retrieved from its path
                options.PackagePath = string.IsNullOrWhiteSpace(options.PackagePath) ? null : System.IO.Path.GetFullPath(options.PackagePath);
                mRuntimeOptions = options;
            })
            .WithNotParsed(errors =>
            {
                LogErrors(errors);
            });
            // A null value here means parsing failed and shutdown with -10 was already requested,
            // so base.OnStartup and all registration are skipped.
            if (mRuntimeOptions == null)
            {
                return;
            }

            base.OnStartup(e);

            mContainer.AddSingleton<IAssemblyLoadByNameService, AssemblyLoadByNameService>();
            mRegistrationService = new RuntimeRegistrationService(mContainer);
            mRegistrationService.RegisterStartupServices(e.Args, mRuntimeOptions);
            // The runtime program's window, message box, file dialog and UI thread services (the studio's: their marks name the
            // Studio container only), its tray icon and startup package loader (marked the same), no robotic component service
            // (as the tools register none) and the notification manager's process events (a stand-in): the main window's view
            // model, the runtime controller and its container factory take them.
            mContainer.AddSingleton<IWindowManagementService, global::Torrovio.Studio.Services.WindowManagementService>();
            mContainer.AddSingleton<IMessageService, global::Torrovio.Studio.Services.MessageService>();
            mContainer.AddSingleton<ISelectionDialogService, global::Torrovio.Studio.Services.SelectionDialogService>();
            mContainer.AddSingleton<IUIThreadInvoker, global::Torrovio.Studio.Services.UIThreadInvoker>();
            mContainer.AddSingleton<IRuntimeSystemTrayService, RuntimeSystemTrayService>();
            mContainer.AddSingleton<IRuntimeSystemTrayWrapper, RuntimeSystemTrayWrapper>();
            mContainer.AddTransient<IStartupPackageLoader, StartupPackageLoader>();
            mContainer.AddSingleton<global::RaltaRix.Robotics.IRoboticComponentService>(() => null, false);
            mContainer.AddSingleton<global::RaltaRix.Services.IDriverEventServiceEx, global::Torrovio.NotificationManager.DriverEventService>();
            // Required services, monitor services and then the UI types of this assembly are
            // registered after the explicit registrations above.
            mRegistrationService.RegisterRequiredServices();
            mRegistrationService.CreateMonitorServices();
            mRegistrationService.RegisterUI(new[] { GetType().Assembly });

            var optionsService = mContainer.GetInstance<IRuntimeOptionsService>();
            // The options reach the options service before any window or view model is resolved.
            optionsService.SetOptions(mRuntimeOptions);

            mRuntimeSplashScreenService = mContainer.GetInstance<IRuntimeSplashScreenService>();
            // The event names for the remote splash screen come straight from the command-line
            // options.
            mRuntimeSplashScreenService.RemoteHideEventName = mRuntimeOptions.HideSplashScreenMutex;
            mRuntimeSplashScreenService.RemoteShowEventName = mRuntimeOptions.ShowSplashScreenMutex;

            Current.MainWindow = null;
            // If no window is resolved, an OK-only error is shown and the application exits with
            // code -11.
            Window window = mContainer.TryGetInstance<RuntimeWindow>();
            if (window == null)
            {
                DisplayFatalError(false, string.Format(MAIN_WINDOW_ERROR, ViewModels.RuntimeViewModel.TORROVIO_TITLE));
                Shutdown(-11);
                return;
            }

            mRuntimeLifetimeManager = mContainer.GetInstance<IRuntimeLifetimeManager>();
            // Checked after the window is resolved but before it is shown. A second copy shows an
            // error and calls Shutdown with its default exit code of 0.
            if (!mRuntimeLifetimeManager.CanStartRuntime)
            {
                DisplayFatalError(false,SINGLE_COPY_ERROR);
                Shutdown();
                return;
            }
            // Paired with SetRuntimeStopped in OnExit, which runs only when the lifetime manager
            // was obtained.
            mRuntimeLifetimeManager.SetRuntimeStarted();
     
            ILogger logger = mContainer.GetInstance<ILogger>();

            // Diagnostics get the container's logger before the window is shown.
            global::RaltaRix.Diagnostics.Diagnostic.Initialize(logger);
            var windowService = mContainer.GetInstance<IMainWindowService>();
            windowService.Initialize(window, true);
            window.Show();


            // From here on, an unhandled exception asks the user whether to terminate.
            mInitialized = true;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            if (mContainer != null)
            {
                IRuntimeController controller;
                try
                {
                    // An ApplicationException during resolution is treated the same as a missing
                    // controller, so shutdown carries on.
                    controller = mContainer.TryGetInstance<IRuntimeController>();
                }
                catch (ApplicationException)
                {
                    controller = null;
                }
                // Any loaded package is unloaded before the container is disposed. The result is
                // ignored, so exit goes ahead even if the unload is canceled.
                controller?.UnloadPackage();
                mContainer.Dispose();
                // With the field null, a later DisplayFatalError call skips the container and logs
                // to Trace.
                mContainer = null;
            }
            if (mRuntimeLifetimeManager != null)
            {
                mRuntimeLifetimeManager.SetRuntimeStopped();
                mRuntimeLifetimeManager = null;
            }
        }

        private void LogErrors(IEnumerable<CommandLine.Error> errors)
        {
            errors.ToList().ForEach(error =>
            {
            });
            // Exit code -10 marks a command-line parse failure.
            Shutdown(-10);
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // DisplayFatalError returns false only when the user answers No, and only then is the
            // exception marked handled so the app keeps running. Before initialization the box
            // offers only OK, so the exception stays unhandled and WPF ends the process.
            if (!DisplayFatalError(mInitialized, string.Format(UNHANDLED_EXCEPTION, ViewModels.RuntimeViewModel.TORROVIO_TITLE, e.Exception.Message), e.Exception))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns true when the application should terminate: on Yes, on OK, or when NoUI is set
        /// and no box is shown.
        /// </summary>
        private bool DisplayFatalError(bool confirmation, string error, Exception ex = null)
        {
            ILogger logger;
            try
            {
                // A null container or an ApplicationException both leave logger null, and the
                // error then goes to Trace.
                logger = mContainer?.TryGetInstance<ILogger>();
            }
            catch (ApplicationException)
            {
                logger = null;
            }
            if (logger != null)
            {
                if (ex != null)
                {
                    logger.LogError<App>(RuntimeLoggerConsts.RUNTIME, ex, error);
                }
                else
                {
                    logger.LogError<App>(RuntimeLoggerConsts.RUNTIME, error);
                }
            }
            else
            {
                System.Diagnostics.Trace.TraceError(error);
                if (ex != null)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            }
            // When parsing failed the options are null, so a box is still shown.
            if (mRuntimeOptions != null && mRuntimeOptions.NoUI)
            {
                return true;
            }
            Window parent;
            try
            {
                IWindowManagementService windowService = mContainer?.TryGetInstance<IWindowManagementService>();
                // The topmost window, if one is found, becomes the owner of the box. Otherwise the
                // box is shown without an owner.
                parent = windowService?.GetTopMostWindow();
            }
            catch (ApplicationException)
            {
                parent = null;
            }
            const string title = "Torrovio Robot Runtime - Fatal Error";
            MessageBoxButton buttons = confirmation ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            mRuntimeSplashScreenService?.HideRemoteSplashScreen();
            MessageBoxResult result;
            if (parent != null)
            {
                result = System.Windows.MessageBox.Show(parent, error, title, buttons, MessageBoxImage.Error);
            }
            else
            {
                result = System.Windows.MessageBox.Show(error, title, buttons, MessageBoxImage.Error);
            }
            // For a Yes/No box, only Yes counts as terminate. For an OK box, OK counts as
            // terminate.
            return result == MessageBoxResult.Yes || result == MessageBoxResult.OK;
        }
    }

    [ExcludeFromCodeCoverage]
    public class RuntimeProgram
    {
        /// <summary>
        /// WPF requires the entry thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // The resolver for Runtime3 and NativeFoundation stays active for the whole WPF run
            // and is disposed when App.Main returns.
            using (new ProductAssemblyResolver(Products.RUNTIME3, Products.NATIVE_FOUNDATION))
            {
                App.Main();
            }
        }
    }
}
