/*
 * Runs a diagnostics service without showing a view. It resolves the service for the requested
 * type from the DI container and hands it the command-line arguments for headless processing. The
 * class registers itself as the view implementation of IUtilityLauncher. Its constructor routes
 * unhandled AppDomain exceptions to the file logger.
 */
namespace Torrovio.Robot.Diagnostics.Startup
{
	using Torrovio.Core.Shared;
	using Torrovio.Diagnostics.Common;
	using Torrovio.Diagnostics.Common.Services;
	using System;
	using Torrovio.Diagnostics.Common.Startup.Services;
	using Torrovio.Shared;

	[Registration(RegistrationType.View, typeof(IUtilityLauncher))]
	public class CommandExecutor : IUtilityLauncher
	{
		private readonly IDIContainer mDiContainer;

		public CommandExecutor(IDIContainer diContainer, IFileLoggerService fileLoggerService)
		{
			mDiContainer = diContainer;

			// Each instance adds its own subscription, and this class never removes it.
			AppDomain.CurrentDomain.UnhandledException += fileLoggerService.CurrentDomainOnUnhandledException;
		}
		public void LaunchUtility(Type serviceType, string[] args)
		{
			// The container is queried on every launch, not at construction. A missing
			// registration or one of the wrong type becomes an ApplicationException rather than a
			// null dereference further on.
			IServiceInfoContainer serviceInfoContainer = this.mDiContainer.GetService(typeof(IServiceInfoContainer)) as IServiceInfoContainer;
			if (serviceInfoContainer == null)
			{
				throw new ApplicationException($@"{nameof(CommandExecutor)}: Failed to get {nameof(IServiceInfoContainer)} from '{this.mDiContainer}'");
			}

			IDiagnosticsService diagnosticsService = serviceInfoContainer.GetDiagnosticsService(serviceType);

			if (diagnosticsService == null)
			{
				throw new ApplicationException($@"{nameof(CommandExecutor)}: Failed to get {nameof(IDiagnosticsService)} for type '{serviceType}'");
			}
			// Only the headless path runs here. UtilityMainViewModel.LaunchUtility instead calls
			// ProcessUtilityMode and shows the service's view.
			diagnosticsService.ProcessHeadlessMode(args);
		}
	}
}
