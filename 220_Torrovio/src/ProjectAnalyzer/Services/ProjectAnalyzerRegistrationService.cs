/*
 * Adds the analyzer's services to the shared tool registration. Wrapper file, directory and
 * collector services go in before the base registration. Bootstrapping, remoting, analyzer,
 * reporter and logger services are added after it, then container services are loaded, and last
 * each wrapper is switched to its project implementation. Plugin registration is declined.
 */
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using System.Reflection;
using Torrovio.Deployment.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared.Remoting;
using Torrovio.Studio.Exports;
using Torrovio.Tools.Services;
using RaltaRix.Updater;

namespace Torrovio.ProjectAnalyzer.Services
{
	public class ProjectAnalyzerRegistrationService : ToolsRegistrationService<ProjectAnalyzerOptions>
	{	
		public ProjectAnalyzerRegistrationService(IDIContainer container)
			: base(container)
		{
		}

		public override void RegisterRequiredServices(params Assembly[] assemblies)
		{
			// The container registers itself as IDIProvider, which the wrappers later use to
			// resolve their project services.
			Container.AddSingleton<IDIProvider>(() => Container);
			Container.AddSingleton<IOriginalServiceProvider, ProjectAnalyzerOriginalServiceProvider>();

			// Registered ahead of the base registration. Until their Initialize calls at the end,
			// these wrappers delegate to the original provider's services.
			Container.AddSingleton<IFileService, ProjectAnalyzerFileService>();
			Container.AddSingleton<IDirectoryService, ProjectAnalyzerDirectoryService>();
			Container.AddSingleton<IDirectoryFileCollector, ProjectAnalyzerDirectoryFileCollector>();

			base.RegisterRequiredServices(assemblies);

			// Add Bootstrapping
			IBootstrapServiceLoader bootstrapServiceLoader = Container.TryGetInstance<IBootstrapServiceLoader>();
			// A loader already registered, for example by the base registration, is reused, and
			// one is added only when none resolves.
			if(bootstrapServiceLoader == null)
			{
				Container.AddSingleton<IBootstrapServiceLoader, BootstrapServiceLoader>();
				bootstrapServiceLoader = Container.GetInstance<IBootstrapServiceLoader>();
			}

			IRemotingRegistrationService remotingRegistrationService = Container.GetInstance<IRemotingRegistrationService>();
			remotingRegistrationService.RegisterServices(Container);
			Container.AddSingleton<IProductSearchPathService, ProductSearchPathService>();
			// the analyzers' scoped automation helper asks for the capabilities; nothing but a registration adds them (as Deploy's does)
			Container.AddSingleton<ICapabilitiesService, Torrovio.Studio.Plugin.Imports.CapabilitiesService>();
			Container.AddSingleton<IProjectAnalyzerService, ProjectAnalyzerService>();
			Container.AddSingleton<IProjectAnalyzerReporter, ProjectAnalyzerReporter>();
			Container.AddSingleton<IProjectAnalyzerLogger, ProjectAnalyzerLogger>();

			Container.AddSingleton<IProjectFileService, ProjectFileService>();
			Container.AddSingleton<IProjectDirectoryService, ProjectDirectoryService>();
			Container.AddSingleton<IProjectDirectoryFileCollector, ProjectDirectoryFileCollector>();

			IContainerLoader containerLoader = bootstrapServiceLoader.LoadBootstrapServices(Container);
			// After loading, the three Initialize calls below switch each wrapper to its project
			// service. Their casts throw if a registration above was replaced by another type.
			containerLoader.LoadContainerServices(Container, SupportedContainers.RaltaRix);

			((IProjectAnalyzerFileService)Container.GetInstance<IFileService>()).Initialize();
			((IProjectAnalyzerDirectoryService)Container.GetInstance<IDirectoryService>()).Initialize();
			((IProjectAnalyzerDirectoryFileCollector)Container.GetInstance<IDirectoryFileCollector>()).Initialize();
		}

		/// <summary>
		/// No plugin is registered, and the out error is always null.
		/// </summary>
		public override bool RegisterPlugin(out string error)
		{
			error = null;
			return false;
		}
	}
}
