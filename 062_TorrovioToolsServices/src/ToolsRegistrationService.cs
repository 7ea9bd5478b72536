using System.Reflection;

using IProcessingIndicator = Torrovio.Core.Shared.Services.IProcessingIndicator;

namespace Torrovio.Tools.Services
{
    /// <summary>
    /// Registers the services required by the tools on top of the shared registration.
    /// </summary>
    /// <typeparam name="T">The type of the settings service.</typeparam>
    public class ToolsRegistrationService<T> : Torrovio.Core.Shared.Services.RegistrationService<T>
        where T : new()
    {
        public ToolsRegistrationService(Torrovio.Shared.IDIContainer container) : base(container)
        {

        }

        public override void RegisterRequiredServices(params Assembly[] assemblies)
        {
            Container.StubSingleton<IProcessingIndicator>();

            Container.ResolveDependencies();

            base.RegisterRequiredServices(assemblies);

            Torrovio.Shared.ILogger logger = ((Torrovio.Shared.IDIProvider)Container).GetInstance<Torrovio.Shared.ILogger>();

            global::RaltaRix.Diagnostics.Diagnostic.Initialize(logger);

            Container.AddSingleton<IConsoleWriter, ConsoleWriter>();
            Container.AddSingleton<IConsoleLogger, ConsoleLogger>();
        }

        public override bool RegisterPlugin(out string error)
        {
            error = null;

            return false;
        }
    }
}
