/*
 * Customizes dependency-injection setup at startup. Before the base registration runs, it hands
 * the file service, directory service and directory file collector types to
 * IOriginalServiceProvider, then replaces those three registrations with workspace-aware versions.
 * Plugin registration loads the plugin, initializes the three replacements and turns any failure
 * into an error string plus a false result. CreateMonitorServices resolves the state change
 * service early, so its event subscriptions exist from startup.
 */
using System;
using System.Reflection;
using System.Windows;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Commands;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Resources;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;

namespace Torrovio.Studio.Services
{
    internal class StudioRegistrationService : RegistrationService<StudioOptions>
    {
        private const string TORROVIO_TITLE = "Torrovio Robot Studio";

        public StudioRegistrationService(IDIContainer container)
            : base(container)
        {
        }

        public override void RegisterRequiredServices(params Assembly[] assemblies)
        {
            // Order matters: the original service provider is registered and initialized with the
            // three interface types while the container still holds their original registrations.
            Container.AddSingleton<IOriginalServiceProvider, OriginalServiceProvider>();
            IOriginalServiceProvider serseIOriginalServiceProvider = Container.GetInstance<IOriginalServiceProvider>();
            serseIOriginalServiceProvider.Initialize(new Type[]
            {
                typeof(IFileService),
                typeof(IDirectoryService),
                typeof(IDirectoryFileCollector)
            });
            // After these replacements, every resolution of the three interfaces returns the
            // workspace versions.
            Container.ReplaceSingleton<IFileService, WorkspaceFileService>();
            Container.ReplaceSingleton<IDirectoryService, WorkspaceDirectoryService>();
            Container.ReplaceSingleton<IDirectoryFileCollector, WorkspaceDirectoryFileCollector>();
            // The base registration runs last, after the replacements are in the container.
            base.RegisterRequiredServices(assemblies);
        }

        public override bool RegisterPlugin(out string error)
        {
            IPluginDiscoveryService pluginDiscoveryService = Container.GetInstance<IPluginDiscoveryService>();
            try
            {
                error = null;
                // A failed plugin load sets the error text but still initializes the workspace
                // services, then returns false.
                bool isloaded = pluginDiscoveryService.LoadPlugin(Container);
                if (!isloaded)
                {
                    error = "Failed to load plugin assembly.";
                }
                // These casts depend on the replacements made in RegisterRequiredServices; if
                // another type is registered, the cast throws and the general catch turns it into
                // an error.
                IWorkspaceFileService wfs = (IWorkspaceFileService)Container.GetInstance<IFileService>();
                wfs.Initialize();
                IWorkspaceDirectoryService wfds = (IWorkspaceDirectoryService)Container.GetInstance<IDirectoryService>();
                wfds.Initialize();
                IWorkspaceDirectoryFileCollector wfc = (IWorkspaceDirectoryFileCollector)Container.GetInstance<IDirectoryFileCollector>();
                wfc.Initialize();
                return isloaded;
            }
            catch (ConfigurationFileException configurationFileException)
            {
                // Configuration errors get extra text telling the user which file to edit or
                // delete before restarting.
                error = configurationFileException.Message + "\r\n\r\nYou can either edit or delete the '" + configurationFileException.FilePath + "' to resolve it and then restart Torrovio Robot Studio.";
                // TryGetInstance is used because a logger may not be registered yet; when none is
                // found, logging is skipped but the error is still returned.
                ILogger loggerService = Container.TryGetInstance<ILogger>();
                if (loggerService != null)
                {
                    loggerService.LogError<StudioRegistrationService>(ShellLoggerConsts.SHELL, configurationFileException, configurationFileException.Message);
                }
                return false;
            }
            catch (Exception e)
            {
                error = e.Message;
                ILogger loggerService = Container.TryGetInstance<ILogger>();
                if (loggerService != null)
                {
                    loggerService.LogError<StudioRegistrationService>(ShellLoggerConsts.SHELL, e, "Error registering plugin: " + e.Message);
                }
                return false;
            }
        }

        public override void CreateMonitorServices()
        {
            // Resolving the singleton runs its constructor, which subscribes to workspace and
            // debugger events; the instance itself is not kept.
            Container.GetInstance<IStateChangeService>();
        }
    }
}
