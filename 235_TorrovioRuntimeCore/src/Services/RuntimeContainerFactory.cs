/*
 * Builds the dependency injection container for a runtime, either a top-level run or a child
 * runtime. It first installs the host logger and core services. It then registers either the run
 * package and its project settings or, when no package is given, remote services. For child
 * runtimes it shares the parent's execution tracker and start-my-day services and creates a
 * metadata service that inherits the top-level project path. Host singletons are then
 * re-registered in the new container, Runner services are loaded, and finally the active
 * environment is chosen from the runtime options.
 */
using System;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.ApplicationFramework.StartMyDay;
using Torrovio.Shared;
using Torrovio.Deployment.Services;
using System.Linq;
using Torrovio.Core.ServiceManagement;
using RaltaRix.Events;
using Torrovio.Core.Contexts;
using Torrovio.Shared.Remoting;
using Torrovio.Core.Shared.Services;
using RaltaRix.Robotics;
using Torrovio.Core.Environments;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.RaltaRix.Settings;

namespace Torrovio.Runtime.Core.Services
{
    [Service(typeof(IRuntimeContainerFactory), ServiceType.Singleton, SupportedContainers.RunnerHost)]
    public class RuntimeContainerFactory : IRuntimeContainerFactory
    {
        private readonly IDIContainerFactory mContainerFactory;
        private readonly IContainerLoader mContainerLoader;
        private readonly IUIThreadInvoker mUiThreadInvoker;
        private readonly IMessageService mMessageService;
        private readonly IRemoteServiceLoader mRemoteServiceLoader;
        private readonly IDIContainer mDIContainer; //Required because we need access to certain singletons e.g MetadataService
        private readonly ILogger mLogger;
        private readonly IWindowManagementService mWindowManagementService;
        private readonly IRoboticComponentService mRoboticComponentService;

        public RuntimeContainerFactory(IDIContainerFactory containerFactory, IContainerLoader containerLoader,
            IUIThreadInvoker uiThreadInvoker, IMessageService messageService,
            IRemoteServiceLoader remoteServiceLoader, IDIContainer diContainer, ILogger logger, IWindowManagementService windowManagementService, IRoboticComponentService roboticComponentService)
        {
            mContainerFactory = containerFactory;
            mContainerLoader = containerLoader;
            mUiThreadInvoker = uiThreadInvoker;
            mMessageService = messageService;
            mRemoteServiceLoader = remoteServiceLoader;
            mDIContainer = diContainer;
            mLogger = logger;
            mWindowManagementService = windowManagementService;
            mRoboticComponentService = roboticComponentService;
        }

        /// <summary>
        /// The two optional arguments are independent: a null package selects remote service
        /// loading, and a null parent skips all sharing with a parent runtime.
        /// </summary>
        public IDIContainer CreateContainer(IRuntimePackage runtimePackage, IServiceProvider serviceProvider, IRuntime parentRuntime = null)
        {
            var container = mContainerFactory.CreateContainer(serviceProvider);

            //Register a singleton logger so that no logging is done based on root logger configuration when
            //MSFT logging is registered in RegisterCoreServices below.
            container.AddSingleton<ILogger>(() => mLogger, false);
            //resolve dependencies now since we need the core service Options to load remote services
            container.ResolveDependencies();
            container.RegisterCoreServices();

            if (runtimePackage != null)
            {
                // The lambda returns the same captured package every time, so every service in
                // this container sees the one package passed in.
                container.AddSingleton(() => runtimePackage);
                // the run's project settings are its package's
                container.AddSingleton<IProjectSettingsService, RuntimeProjectSettingsService>();
                container.ResolveDependencies();
            }
            else
            {
                mRemoteServiceLoader.LoadRemoteServices(container);
            }

            if (parentRuntime != null)
            {
                //Share the parent's ExecutionTracker so that sub runtimes get their session instructions stitched together.
                var executionTracker = parentRuntime.GetInstance<IExecutionTracker>();
                // The tracker is resolved from the parent once here, and the lambda hands that
                // same instance to every request in the child container.
                container.AddSingleton(() => executionTracker);

                //Share parent runtime start my day service for now. It's only used to indicate
                //FaultPointCommencing. Do not want to add a file context to all child sessions since the file would be overwritten.
                //If the Automation still has 'characteristics', then sharing its service wouldn't be correct.
                var startMyDayService = parentRuntime.GetInstance<IStartMyDayService>();
                container.AddSingleton(() => startMyDayService);

                var startMyDayControlService = parentRuntime.GetInstance<IStartMyDayControlService>();
                container.AddSingleton(() => startMyDayControlService);

                var parentMetadataService = parentRuntime.GetInstance<IProjectMetadataService>();
                // Example: if the parent's TopLevelProjectPath is empty and its ProjectPath is P,
                // the child's TopLevelProjectPath becomes P. A grandchild then copies P from this
                // child, so the whole chain points at the outermost project.
                var metadataService = new RuntimeProjectMetadataService(runtimePackage)
                {
                    TopLevelProjectPath = string.IsNullOrEmpty(parentMetadataService.TopLevelProjectPath) 
                    ? parentMetadataService.ProjectPath : parentMetadataService.TopLevelProjectPath
                };
                container.AddSingleton<IProjectMetadataService>(() => metadataService);
            }

            // These are taken from the host container and registered into the new one, so all
            // runtime containers share the host's package factory and dialog service.
            var packageFactory = mDIContainer.GetInstance<IRuntimePackageFactory>();
            var dialogService = mDIContainer.GetInstance<IDialogService>();

            container.AddSingleton(() => packageFactory);

            // Registering this factory lets code inside the runtime create nested runtime
            // containers through the same instance.
            container.AddSingleton<IRuntimeContainerFactory>(() => this);
            container.AddSingleton<IMessageService>(() => mMessageService);
            // The same message service object is exposed under both interfaces. The cast throws
            // InvalidCastException if it does not implement ILegacyMessageService.
            container.AddSingleton<ILegacyMessageService>(() => (ILegacyMessageService)mMessageService);
            container.AddSingleton<IUIThreadInvoker>(() => mUiThreadInvoker);
            container.AddSingleton(() => mWindowManagementService);
            container.AddTransient<IResourceHelper, ResourceHelper>();
            container.AddSingleton(() => mRoboticComponentService, false);
            container.AddSingleton<IDialogService>(() => dialogService);


            //remoting registration needs to invoked after services from default container are registered
            var remotingRegistrationService = container.GetInstance<IRemotingRegistrationService>();
            remotingRegistrationService.RegisterServices(container);

            // Runner-scoped services are loaded after the remoting registrations, with the host
            // container passed along. Dependencies are resolved once more before any of them are
            // fetched below.
            mContainerLoader.LoadContainerServices(container, SupportedContainers.Runner, mDIContainer);
            container.ResolveDependencies();

            if (runtimePackage != null)
            {
                var runtimeOptionsService = container.GetInstance<IRuntimeOptionsService>();
                var options = runtimeOptionsService.GetOptions();
                var activeEnvironmentService = container.GetInstance<IActiveEnvironmentService>();
                // An environment id takes precedence over a name. When neither is set, the active
                // environment is left unchanged.
                if (!string.IsNullOrEmpty(options.ActiveEnvironmentId))
                {
                    activeEnvironmentService.SetActiveEnvironment(new ComponentIdentity(options.ActiveEnvironmentId));
                }
                else if (!string.IsNullOrEmpty(options.ActiveEnvironmentName))
                {
                    activeEnvironmentService.SetActiveEnvironment(options.ActiveEnvironmentName);
                }
            }

            return container;
        }
    }
}
