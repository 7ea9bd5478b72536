/*
 * Finds, loads and wires the shell's plugin assembly. The name comes from the Shell
 * configuration's PluginAssembly value or else the default, must not contain a folder, loses a
 * .dll extension, and is passed to Assembly.Load. LoadPlugin builds the plugin's IPluginService
 * through its public single-IDIContainer constructor, lets it register exports and services and
 * initialize exports, then checks that the container resolves every exportable interface from the
 * exports namespace. A missing or failing assembly makes LoadPlugin return false, while a bad
 * plugin type or an unresolved export throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Models;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Shared;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Represents plugin discovery service.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class PluginDiscoveryService : IPluginDiscoveryService
    {
        private readonly ILogger mLogger;
        private readonly IConfigurationService mConfigurationService;

        protected internal const string PLUGIN_ASSEMBLY_SETTING = "pluginAssembly";
        private const string TORROVIO_EXPORTS_ASSEMBLY = "Torrovio.Studio.Exports";
        private const string DLL_EXTENSION = ".dll";
        private const string DEFAULT_PLUGIN_ASSEMBLY = "Torrovio.Studio.Plugin.dll";

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginDiscoveryService"/> class.
        /// </summary>
        /// <param name="logger">A general purpose logger.</param>
        /// <param name="configurationService">A configuration service.</param>
        public PluginDiscoveryService(ILogger logger, IConfigurationService configurationService)
        {
            this.mLogger = logger;
            this.mConfigurationService = configurationService;
        }

        /// <summary>
        /// Attempts to load a plugin asset for extending the shell functionality.
        /// </summary>
        /// <returns>True when succeeded; false otherwise.</returns>
        public bool LoadPlugin(IDIContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            // Load failures are logged and become null, so only they yield false; a configured
            // name that contains a folder throws from GetPluginFileName(true) instead.
            Assembly pluginAssembly = GetPluginAssembly();
            if (pluginAssembly == null)
            {
                return false;
            }

            IPluginService pluginService = GetPluginService(pluginAssembly, container);
            IEnumerable<Type> exportedInterfaces = GetExportedTypes();

            // Exports are registered before the plugin's services and initialized after both, and
            // the check against the filled container runs last.
            pluginService.RegisterExports(exportedInterfaces);
            pluginService.RegisterServices();
            pluginService.InitializeExports(exportedInterfaces);

            VerifyExports(container, exportedInterfaces);
            return true;
        }

        /// <summary>
        /// Returns a plugin file name to support extended functionality
        /// </summary>
        /// <returns>A plugin file name.</returns>
		public string GetDefaultPluginFileName()
		{
			return DEFAULT_PLUGIN_ASSEMBLY;
		}

        /// <summary>
        /// Returns a plugin file name to support extended functionality
        /// </summary>
        /// <returns>A plugin file name or null.</returns>
		public string GetPluginFileName()
		{
			// The non-throwing variant returns null instead of throwing when the configured name
			// contains a folder.
			return GetPluginFileName(false);
		}

		protected internal Assembly GetPluginAssembly()
		{
			string fileName = this.GetPluginFileName(true);

			try
			{
				// Assembly.Load takes an assembly name rather than a path, which is why folders
				// are rejected and the .dll extension is removed.
				return Assembly.Load(fileName);
			}
			catch (FileNotFoundException e)
			{
				mLogger.LogError<PluginDiscoveryService>(ShellLoggerConsts.SHELL, e, "Plugin file is not found: " + fileName);
				return null;
			}
			catch (Exception e)
			{
				mLogger.LogError<PluginDiscoveryService>(ShellLoggerConsts.SHELL, e, "Plugin discovery - failed to load plugin " + fileName);
				return null;
			}
		}

		protected internal virtual IPluginService GetPluginService(Assembly pluginAssembly, IDIContainer container)
		{
			// Takes the first concrete class implementing IPluginService in the order
			// GetExportedTypes returns them.
			Type pluginType = pluginAssembly.GetExportedTypes().FirstOrDefault(t => !t.IsAbstract && t.IsClass && typeof(IPluginService).IsAssignableFrom(t));
			if (pluginType == null)
			{
				throw new ApplicationException("Plugin does not implement " + typeof(IPluginService).Name + " entry point service.");
			}

			// The constructor must have exactly one parameter of type IDIContainer; the container
			// given to LoadPlugin is passed to it.
			var constructor = pluginType.GetConstructors().FirstOrDefault(c => c.IsPublic && c.GetParameters().Count() == 1 && c.GetParameters().First().ParameterType == typeof(IDIContainer));
			if (constructor == null)
			{
				throw new ApplicationException($"Plugin {pluginType} missing constructor with {typeof(IDIContainer)} type parameter.");
			}

			mLogger.LogDebug<PluginDiscoveryService>(ShellLoggerConsts.SHELL, $"Register plugin service: {pluginType}");
			IPluginService plugin = Activator.CreateInstance(pluginType, container) as IPluginService;

			return plugin;
		}

		protected internal Dictionary<Type, object> VerifyExports( IDIContainer container, IEnumerable<Type> exportedInterfaces, bool throwOnError = true )
		{
			Dictionary<Type, object> exports = new Dictionary<Type, object>(10);

			foreach (Type type in exportedInterfaces)
			{
				ServiceExportAttribute exportedAttribute = type.GetCustomAttribute<ServiceExportAttribute>(false);
				// An interface without the attribute counts as exportable; only an explicit
				// Exportable false skips it.
				bool isExportable = exportedAttribute == null || exportedAttribute.Exportable;
				if (!isExportable)
				{
					continue;
				}

				object exported = container.TryGetInstance(type);

				// A null result means the plugin did not supply the interface. By default this
				// throws; when throwOnError is false the interface is skipped.
				if (exported == null)
				{
					if (throwOnError)
					{
						throw new ApplicationException("Plugin does not implement required " + type.Name + " service.");
					}
					else
					{
						continue;
					}
				}

				this.mLogger.LogDebug<PluginDiscoveryService>(ShellLoggerConsts.SHELL, "Register plugin required export " + type.Name + " to " + exported.GetType().Name );

				// Dictionary.Add throws if the same interface appears twice in the list.
				exports.Add(type, exported);
			}

			return exports;
		}

		protected internal virtual IEnumerable<Type> GetExportedTypes()
		{
			// The exports stand in the one product library, under the exports assembly's name as their namespace.
			Assembly torrovioExports = typeof(IPluginService).Assembly;
			var exportedInterfaces = torrovioExports.GetExportedTypes().Where(t => t.IsInterface && t.IsPublic && t.Namespace == PluginDiscoveryService.TORROVIO_EXPORTS_ASSEMBLY);
			// The query is lazy, so this attribute filter runs again on every enumeration of the
			// returned sequence.
			exportedInterfaces = exportedInterfaces.Where(t =>
			{
				ServiceExportAttribute exportedAttribute = t.GetCustomAttribute<ServiceExportAttribute>(false);
				return exportedAttribute == null || exportedAttribute.Exportable;
			});

			return exportedInterfaces;
		}

		private string GetPluginFileName(bool throwOnError)
		{
			this.mLogger.LogDebug<PluginDiscoveryService>(ShellLoggerConsts.SHELL, "Plugin discovery - load from application folder");

			string fileName = GetDefaultPluginFileName();

			// The configured value replaces the default only when it is non-empty.
			if (this.mConfigurationService.Load<ShellConfigModel>("Shell", out var shellConfig))
			{
				if(!string.IsNullOrEmpty( shellConfig.PluginAssembly ) )
				{
					fileName = shellConfig.PluginAssembly;
				}
			}

			if (string.IsNullOrEmpty(fileName))
			{
				if (throwOnError)
				{
					throw new ApplicationException("'pluginAssembly' setting is not configured.");
				}

				return null;
			}

			// A name such as plugins\My.dll has a directory part and is rejected.
			if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)))
			{
				if (throwOnError)
				{
					throw new ApplicationException($"'pluginAssembly' setting cannot include file path.");
				}
				else
				{
					return null;
				}
			}

			// For example, My.Plugin.dll becomes My.Plugin; any other extension is left in place.
			if (Path.GetExtension(fileName).Equals(PluginDiscoveryService.DLL_EXTENSION, StringComparison.OrdinalIgnoreCase))
			{
				fileName = Path.GetFileNameWithoutExtension(fileName);
			}

			this.mLogger.LogDebug<PluginDiscoveryService>(ShellLoggerConsts.SHELL, "Plugin discovery - " + fileName);

			return fileName;
		}
	}
}
