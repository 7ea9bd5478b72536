/*
 * Extends the tools registration base for the tester. After the base registrations, it makes sure
 * a bootstrap service loader exists and registers product search, service discovery, expression
 * evaluation and legacy startup services. It then loads common container services, first generally
 * and then for the assemblies holding IConsoleTestRunner and ToolsContainerTypeService. Plugin
 * registration reports no error and returns false.
 */
using System.Reflection;
using RaltaRix.Updater;
using Torrovio.Core;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.CompareOperators;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Testing.Services;
using Torrovio.Tools.Services;

namespace Torrovio.Tester
{
    public class TesterRegistrationService : ToolsRegistrationService<TesterOptions>
    {
        public TesterRegistrationService(IDIContainer container) : base(container)
        {
        }

        /// <summary>
        /// Registers required services for core dependency injection.
        /// </summary>
        /// <param name="assemblies">The assemblies to register core services for.</param>
        public override void RegisterRequiredServices(params Assembly[] assemblies)
        {
            base.RegisterRequiredServices(assemblies);

            // register core services required for startup listener
            IBootstrapServiceLoader bootstrapServiceLoader = Container.TryGetInstance<IBootstrapServiceLoader>();
            // An already registered loader is reused; otherwise one is added as a singleton and
            // resolved, so the loader is never null below.
            if (bootstrapServiceLoader == null)
            {
                Container.AddSingleton<IBootstrapServiceLoader, BootstrapServiceLoader>();
                bootstrapServiceLoader = Container.GetInstance<IBootstrapServiceLoader>();
            }

            Container.AddSingleton<IProductSearchPathService, ProductSearchPathService>();
            Container.AddSingleton<IServiceDiscovery, ServiceDiscovery>();

            // Transient registrations give a new instance on every resolve, unlike the singletons
            // around them.
            Container.AddTransient<ICompareOperatorProvider, CompareOperatorProvider>();
            Container.AddTransient<IExpressionEvaluationService, ExpressionEvaluationService>();
            Container.AddTransient<IBooleanExpressionExecutor, BooleanExpressionExecutor>();

            Container.AddSingleton<ILegacyStartupInitialization, LegacyStartupInitialization>();

            // Bootstrap loading runs after the registrations above on the same container. The
            // returned loader then loads COMMON services three times: without an assembly name,
            // then for the test runner's assembly, then for the tools assembly.
            IContainerLoader bootLoader = bootstrapServiceLoader.LoadBootstrapServices(Container);
            bootLoader.LoadContainerServices(Container, SupportedContainers.COMMON);
            bootLoader.LoadContainerServices(Container, typeof(IConsoleTestRunner).Assembly.GetName().Name, SupportedContainers.COMMON);
            bootLoader.LoadContainerServices(Container, typeof(ToolsContainerTypeService).Assembly.GetName().Name, SupportedContainers.COMMON);
        }

        /// <inheritdoc/>
        public override bool RegisterPlugin(out string error)
        {
            // ignore error messages
            error = null;
            // The error is always null and the result false.
            return false;
        }
    }
}
