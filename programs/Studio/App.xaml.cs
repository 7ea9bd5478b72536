using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Services;
using Torrovio.Studio.UI.Windows;
using Torrovio.Updater.TypeManagement;

namespace Torrovio.Studio
{
    /// <summary>
    /// The studio's start. It builds the studio container: the [Registration] services of the library and the
    /// [Service] services of the Studio container (<see cref="SupportedContainers.Studio"/>), then the plug-in, the
    /// monitor services and the view models and windows; it runs the startup services (the studio options, the
    /// application initialization with the startup options and system events) and shows <see cref="StudioWindow"/>,
    /// whose XAML binds it to the StudioViewModel. The window's own commands do the rest: the settings and the
    /// <see cref="IStartupEvents"/> subscribers once it is initialized, the application start once it is shown.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class App : Application
    {
        private const string TORROVIO_TITLE = "Torrovio Robot Studio";
        private const string START_ERROR = TORROVIO_TITLE + " cannot start.\r\n\r\n{0}";

        private IDIContainer mContainer = new DIContainer();
        private ProductAssemblyResolver mProductResolver;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // As the runtime's start: the product's former assembly names (designers, images, prompts) resolve to the library.
            mProductResolver = new ProductAssemblyResolver("Runtime3", "NativeFoundation");

            var options = new StudioOptions();
            var registrationService = new StudioRegistrationService(mContainer);
            string error;
            try
            {
                // Order of the registration service: startup services, required services (the workspace-aware file
                // services first), the Studio container, the plug-in, the monitors, then the view models and windows.
                registrationService.RegisterStartupServices(e.Args, options);
                registrationService.RegisterRequiredServices();
                // The studio runs no robot: its runtime container factory hands the runtimes no robotic component service
                // (the runtime works without one), as the tools' registration does.
                mContainer.AddSingleton<global::RaltaRix.Robotics.IRoboticComponentService>(() => null, false);
                // The notification manager service's process events (its driver is no part of these files): the runtime container
                // factory and the adapter info service take them; the stand-in keeps the registered process handlers.
                mContainer.AddSingleton<global::RaltaRix.Services.IDriverEventServiceEx, global::Torrovio.NotificationManager.DriverEventService>();
                LoadStudioContainer();
                if (!registrationService.RegisterPlugin(out error))
                {
                    Stop(error);
                    return;
                }

                registrationService.CreateMonitorServices();
                registrationService.RegisterUI();

                mContainer.GetInstance<IStudioOptionsService>().SetOptions(options);
                mContainer.GetInstance<IApplicationInitializationService>().Initialize();
            }
            catch (ApplicationException ex)
            {
                // A configuration file the studio cannot read: the registration service's message says which.
                Stop(ex.Message);
                return;
            }

            var window = mContainer.TryGetInstance<StudioWindow>();
            if (window == null)
            {
                Stop("Failed to create the main window.");
                return;
            }

            MainWindow = window;
            window.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            (mContainer as IDisposable)?.Dispose();
            mContainer = null;
            mProductResolver?.Dispose();
        }

        // The [Service] classes of the studio's container, loaded the way the runtime loads its own.
        private void LoadStudioContainer()
        {
            var bootstrapServiceLoader = mContainer.TryGetInstance<IBootstrapServiceLoader>();
            if (bootstrapServiceLoader == null)
            {
                mContainer.AddSingleton<IBootstrapServiceLoader, BootstrapServiceLoader>();
                bootstrapServiceLoader = mContainer.GetInstance<IBootstrapServiceLoader>();
            }

            bootstrapServiceLoader.LoadBootstrapServices(mContainer).LoadContainerServices(mContainer, SupportedContainers.Studio);
        }

        private void Stop(string error)
        {
            MessageBox.Show(string.Format(START_ERROR, error), TORROVIO_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown(-1);
        }
    }
}
