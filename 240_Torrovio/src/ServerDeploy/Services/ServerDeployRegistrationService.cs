/*
 * Extends the tools registration service with what the deploy console needs.
 * RegisterRequiredServices runs the base registration, makes sure a bootstrap service loader
 * exists and registers remoting services. It then adds singletons for product search paths, the
 * original-service provider and the deploy service, after which the bootstrap loader loads
 * container services for the Unity10 and Rest4DotNet1 flags. RegisterPlugin registers nothing and
 * returns false with a null error.
 */
using RaltaRix.Updater;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Shared.Remoting;
using Torrovio.Studio.Exports;
using Torrovio.Tools.Services;
using System.Reflection;

namespace Torrovio.ServerDeploy.Services
{
    /// <inheritdoc />
    public class ServerDeployRegistrationService : ToolsRegistrationService<ServerDeployOptions>
    {
        public ServerDeployRegistrationService(IDIContainer container) : base(container)
        {
        }

        public override void RegisterRequiredServices(params Assembly[] assemblies)
        {
            base.RegisterRequiredServices(assemblies);

            var bootstrapLoader = Container.TryGetInstance<IBootstrapServiceLoader>();
            // The loader is added only if the base registration did not already provide one, so an
            // existing registration is kept.
            if (bootstrapLoader == null)
            {
                Container.AddSingleton<IBootstrapServiceLoader, BootstrapServiceLoader>();
                bootstrapLoader = Container.GetInstance<IBootstrapServiceLoader>();
            }

            //register remoting container services
            var remotingRegSvc = Container.GetInstance<IRemotingRegistrationService>();
            remotingRegSvc.RegisterServices(Container);

            Container.AddSingleton<IProductSearchPathService, ProductSearchPathService>();
            Container.AddSingleton<IOriginalServiceProvider, ServerDeployOriginalServiceProvider>();
            Container.AddSingleton<IConsoleServerDeployService, ConsoleServerDeployService>();

            var loader = bootstrapLoader.LoadBootstrapServices(Container);
            loader.LoadContainerServices(Container, SupportedContainers.Unity10 | SupportedContainers.Rest4DotNet1);
        }

        public override bool RegisterPlugin(out string error)
        {
            error = null;
            return false;
        }
    }
}
