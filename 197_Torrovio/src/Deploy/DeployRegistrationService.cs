/*
 * Builds the deployment tool's container. It first registers the original-service provider and
 * swaps in the Deploy file, directory and file-collector wrappers. It then runs the base
 * registrations, the bootstrap services, remoting and the product services that console deployment
 * uses. Finally it lets the bootstrap container loader add Windows services, then switches each
 * wrapper to its project-backed service by calling Initialize.
 */
using System.Reflection;
using RaltaRix.Updater;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Services;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.Remoting;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Plugin.Imports;
using Torrovio.Studio.Plugin.Services;
using Torrovio.Design.Services;
using Torrovio.Tools.Services;
using Torrovio.Deployment.Design.Services;


namespace Torrovio.Deploy
{
    public class DeployRegistrationService : ToolsRegistrationService<DeployOptions>
    {
        public DeployRegistrationService(IDIContainer container)
            : base(container)
        {
        }

        public override void RegisterRequiredServices(params Assembly[] assemblies)
        {
            // Each wrapper's constructor takes IOriginalServiceProvider, so this registration must
            // exist whenever one of the wrappers is created.
            Container.AddSingleton<IOriginalServiceProvider, DeployOriginalServiceProvider>();

            Container.ReplaceSingleton<IFileService, DeployFileService>();
            Container.ReplaceSingleton<IDirectoryService, DeployDirectoryService>();
            Container.ReplaceSingleton<IDirectoryFileCollector, DeployDirectoryFileCollector>();
            
            base.RegisterRequiredServices(assemblies);

            // Reuses a bootstrap loader if one is already registered; otherwise it registers the
            // default loader and resolves that.
            var bootstrapper = Container.TryGetInstance<IBootstrapServiceLoader>();
            if (bootstrapper == null)
            {
                Container.AddSingleton<IBootstrapServiceLoader, BootstrapServiceLoader>();
                bootstrapper = Container.GetInstance<IBootstrapServiceLoader>();
            }

            var containerLoader = bootstrapper.LoadBootstrapServices(Container);

            Container.AddSingleton<IRuntimeOptionsService, RuntimeOptionsService>();

            var remoting = Container.GetInstance<IRemotingRegistrationService>();

            remoting.RegisterServices(Container);

            Container.AddSingleton<IProductSearchPathService, ProductSearchPathService>();
            Container.AddSingleton<ICapabilitiesService, CapabilitiesService>();
            Container.AddSingleton<IFileSupportService, FileSupportService>();

            Container.AddSingleton<IUniqueIdGenerator, UniqueIdGenerator>();
            Container.AddSingleton<ILegacyStartupInitialization, LegacyStartupInitialization>();

            Container.AddSingleton<IConsoleDeploymentService, ConsoleDeploymentService>();
            Container.AddSingleton<IProjectFileService, ProjectFileService>();
            Container.AddSingleton<IProjectDirectoryService, ProjectDirectoryService>();
            
            // Windows container services load after every registration above, and only then are
            // the three wrappers cast and initialized; a cast throws InvalidCastException if
            // IFileService, IDirectoryService or IDirectoryFileCollector now resolves to some
            // other type.
            containerLoader.LoadContainerServices(Container, SupportedContainers.Windows);

            ((IDeployFileService)Container.GetInstance<IFileService>()).Initialize();
            ((IDeployDirectoryService)Container.GetInstance<IDirectoryService>()).Initialize();
            ((IDeployDirectoryFileCollector)Container.GetInstance<IDirectoryFileCollector>()).Initialize();
        }

        /// <summary>
        /// Always reports that no plugin was registered, with a null error.
        /// </summary>
        public override bool RegisterPlugin(out string error)
        {
            error = null;
            return false;
        }
    }
}
