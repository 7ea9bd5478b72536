/*
 * Sets up the dependency container for the studio. It swaps the file, directory and file-collector
 * services for workspace versions, then loads the plugin and initializes those replacements.
 * Plugin loading reports failure through a boolean and an error message instead of throwing, and
 * it turns configuration file problems into text for the user. CreateMonitorServices then forces
 * the state change service to be built.
 */
using System.Reflection;
using Newtonsoft.Json;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Exports;

namespace Torrovio.Studio.Services
{
	/// <summary>
	/// Studio implementation of the registration service.
	/// This class takes care of registering the plugin services.
	/// </summary>
	internal class StudioRegistrationService : RegistrationService<StudioOptions>
	{
		private const string TORROVIO_TITLE = "Torrovio Robot Studio";

		public StudioRegistrationService(IDIContainer container) : base(container)
		{
		}

		public override void RegisterRequiredServices(params Assembly[] assemblies)
		{
			Container.AddSingleton<IOriginalServiceProvider, OriginalServiceProvider>();
			var originalServiceProvider = Container.GetInstance<IOriginalServiceProvider>();
			// The provider is initialized with the three service types while the container still
			// holds their existing registrations, before the lines below replace them.
			originalServiceProvider.Initialize(typeof(IFileService), typeof(IDirectoryService), typeof(IDirectoryFileCollector));
			Container.ReplaceSingleton<IFileService, WorkspaceFileService>();
			Container.ReplaceSingleton<IDirectoryService, WorkspaceDirectoryService>();
			Container.ReplaceSingleton<IDirectoryFileCollector, WorkspaceDirectoryFileCollector>();

			// Base registration runs only after the three replacements are in place.
			base.RegisterRequiredServices(assemblies);
		}

		public override bool RegisterPlugin(out string error)
		{
			var pluginDiscovery = Container.GetInstance<IPluginDiscoveryService>();
			try
			{
				error = null;
				var success = pluginDiscovery.LoadPlugin(Container);
				if (!success)
				{
					// A failed load still goes on to initialize the workspace services below, and
					// the caller then gets false with this message.
					error = "Failed to load plugin assembly.";
				}

				(Container.GetInstance<IFileService>() as IWorkspaceFileService).Initialize();
				(Container.GetInstance<IDirectoryService>() as IWorkspaceDirectoryService).Initialize();
				(Container.GetInstance<IDirectoryFileCollector>() as IWorkspaceDirectoryFileCollector).Initialize();

				return success;
			}
			catch (ConfigurationFileException ex)
			{
				if(ex.InnerException is JsonReaderException jsonException)
				{
					// Provide a more precise error message for a syntax error.
					error = $"A configuration file contains an invalid value and Robot Studio cannot continue. " +
						$"Robot Studio will close when you dismiss this message.\r\n\r\n" +
						$"To resolve this error, open the {ex.FilePath} " +
						$"file in a text editor and replace the invalid value " +
						$"'{jsonException.Path}' that is found on line # {jsonException.LineNumber} " +
						$"at position {jsonException.LinePosition}.\r\n\r\n" +
						$"Error message: {ex.Message.Replace($" Path '{jsonException.Path}', " +
						$"line {jsonException.LineNumber}, position {jsonException.LinePosition}.", "")}";
				}
				else
				{
					// Generically acceptable error.
					error = $"{ex.Message}\r\n\r\nYou can either edit or delete the '{ex.FilePath}' to resolve it" +
						$" and then restart {TORROVIO_TITLE}.";
				}

				// TryGetInstance may yield null, in which case the error is only returned, not
				// logged.
				var logger = Container.TryGetInstance<ILogger>();
				if(logger is not null)
				{
					logger.LogError<StudioRegistrationService>(ShellLoggerConsts.SHELL, ex, ex.Message);
				}
				return false;
			}
			catch (System.Exception ex)
			{
				// Any other exception, including one thrown while initializing the workspace
				// services, returns false with the raw exception message.
				error = ex.Message;
				var logger = Container.TryGetInstance<ILogger>();
				if(logger is not null)
				{
					logger.LogError<StudioRegistrationService>(ShellLoggerConsts.SHELL, ex, "Error registering plugin: " + ex.Message);
				}
				return false;
			}
		}

		public override void CreateMonitorServices()
		{
			// Resolving the singleton runs its constructor, which subscribes it to workspace and
			// debugger events; the instance itself is not kept here.
			Container.GetInstance<IStateChangeService>();
		}
	}
}
