/*
 * Registers the services the runtime container needs, in order. The base registration runs first,
 * then IProcessingIndicator is stubbed. A bootstrap service loader is then taken from the
 * container, or added as BootstrapServiceLoader when none is registered. Finally, the loader it
 * produces registers the services meant for the Runtime container.
 */
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.Reflection;
using Torrovio.Core.ServiceManagement;

namespace Torrovio.Runtime.Core.Services
{
    public class RuntimeRegistrationService : RegistrationService<RuntimeOptions>
    {
        public RuntimeRegistrationService(IDIContainer container) : base(container)
        {
        }

        public override void RegisterRequiredServices(params Assembly[] assemblies)
        {
            base.RegisterRequiredServices(assemblies);

            Container.StubSingleton<IProcessingIndicator>();

            var bootstrapServiceLoader = Container.TryGetInstance<IBootstrapServiceLoader>();
            if (bootstrapServiceLoader == null)
            {
                Container.AddSingleton<IBootstrapServiceLoader, BootstrapServiceLoader>();
                bootstrapServiceLoader = Container.GetInstance<IBootstrapServiceLoader>();
            }

            var containerLoader = bootstrapServiceLoader.LoadBootstrapServices(Container);
            containerLoader.LoadContainerServices(Container, SupportedContainers.Runtime);
        }

        /// <summary>
        /// Plugin registration always reports failure, with no error message.
        /// </summary>
        public override bool RegisterPlugin(out string error)
        {
            error = null;
            return false;
        }
    }
}
