/*
 * Builds the DI registrations for the upgrade tool on top of the base tools registration. The
 * order matters: a bootstrap loader must exist before it can load the bootstrap services, those
 * services yield the container loader, and the loader pulls in service types only after the
 * explicit singletons and remoting services are registered. It loads the library services first,
 * then the tools assembly and the parser's assembly, and the internal services last.
 */
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using Torrovio.Shared.Remoting;
using Torrovio.Studio.Exports;
using Torrovio.Tools.Services;
using System;
using System.Reflection;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public class UpgradeRegistrationService : ToolsRegistrationService<UpgradeOptions>
    {
        public UpgradeRegistrationService(IDIContainer? container) : base(container)
        {
        }

        public override void RegisterRequiredServices(params Assembly[] assemblies)
        {
            base.RegisterRequiredServices(assemblies);

            // A loader the caller has already registered is kept; otherwise the default one is
            // added and then resolved.
            var serviceLoader = Container.TryGetInstance<IBootstrapServiceLoader>();
            if (serviceLoader == null)
            {
                Container.AddSingleton<IBootstrapServiceLoader, BootstrapServiceLoader>();
                serviceLoader = Container.GetInstance<IBootstrapServiceLoader>();
            }

            IContainerLoader loader = serviceLoader.LoadBootstrapServices(Container);

            Container.AddSingleton<IProductSearchPathService, global::RaltaRix.Updater.ProductSearchPathService>();
            Container.AddSingleton<IRuntimeOptionsService, RuntimeOptionsService>();
            Container.AddSingleton<ILegacyStartupInitialization, LegacyStartupInitialization>();
            Container.AddSingleton<IOriginalServiceProvider, UpgradeOriginalServiceProvider>();

            IRemotingRegistrationService registrationService = Container.GetInstance<IRemotingRegistrationService>();
            registrationService.RegisterServices(Container);

            loader.LoadContainerServices(Container, SupportedContainers.Library);
            // The tools assembly and the parser's assembly are passed with all listed container
            // flags combined.
            loader.LoadContainerServices(Container, typeof(ToolsContainerTypeService).Assembly.GetName().Name, SupportedContainers.Window | SupportedContainers.External | SupportedContainers.Console | SupportedContainers.Library | SupportedContainers.Internal);
            loader.LoadContainerServices(Container, typeof(LegacySolutionParser).Assembly.GetName().Name, SupportedContainers.Window | SupportedContainers.External | SupportedContainers.Console | SupportedContainers.Library | SupportedContainers.Internal);
            loader.LoadContainerServices(Container, SupportedContainers.Internal);
        }

        /// <summary>
        /// No plugin registration is done: error stays null and the result is always false.
        /// </summary>
        public override bool RegisterPlugin(out string? error)
        {
            error = null;
            return false;
        }
    }
}
