/*
 * Finds, loads and wires up the plug-in assembly named in the Shell configuration. LoadPlugin
 * drives the steps: the configured name is checked and reduced to a bare assembly name, the
 * assembly is loaded, its first concrete IPluginService type is built around the DI container, and
 * the public interfaces of the exports assembly are handed to it for registration and
 * initialization. Verification then resolves each exportable interface from the container and
 * throws if any is missing. Only a missing or unloadable assembly yields false; configuration and
 * plug-in shape errors surface as exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Models;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Services
{
    [Registration]
    public class PluginDiscoveryService : IPluginDiscoveryService
    {
        /// <summary>
        /// Used only in error messages; the value itself is read from
        /// ShellConfigModel.PluginAssembly.
        /// </summary>
        protected internal const string PLUGIN_ASSEMBLY_SETTING = "pluginAssembly";
        /// <summary>
        /// Loaded by name in GetExportedTypes to list the interfaces a plug-in must provide.
        /// </summary>
        private const string TORROVIO_EXPORTS_ASSEMBLY = "Torrovio.Studio.Exports";
        private const string DLL_EXTENSION = ".dll";

        private readonly ILogger mLogger;
        private readonly IConfigurationService mConfigurationService;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="configurationService"></param>
        public PluginDiscoveryService(ILogger logger, IConfigurationService configurationService)
        {
            mLogger = logger;
            mConfigurationService = configurationService;
        }

        /// <summary>
        /// Loads plug-in
        /// </summary>
        public bool LoadPlugin(IDIContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            // load plug-in
            var pluginAssembly = GetPluginAssembly();
            if (pluginAssembly == null)
            {
                return false;
            }

            // Exceptions from GetPluginService propagate to the caller rather than turning into a
            // false result.
            var pluginService = GetPluginService(pluginAssembly, container);
            var exportedInterfaces = GetExportedTypes();
            // Exports are registered before the plug-in's own services and initialized afterwards;
            // verification at the end expects all of this to be in place.
            pluginService.RegisterExports(exportedInterfaces);
            pluginService.RegisterServices();
            pluginService.InitializeExports(exportedInterfaces);

            // The returned map of resolved exports is discarded; with throwOnError true a missing
            // exportable service throws instead.
            VerifyExports(container, exportedInterfaces, true);
            return true;
        }

        /// <summary>
        /// Gets plugin file name
        /// </summary>
        /// <returns></returns>
        public string GetPluginFileName()
        {
            // Non-throwing variant: returns null when the configuration or setting is unusable.
            return GetPluginFileName(false);
        }

        /// <summary>
        /// Loads and returns plugin assembly
        /// </summary>
        protected internal Assembly GetPluginAssembly()
        {
            // Called outside the try, so configuration errors thrown here are not converted into a
            // null result.
            var pluginAssemblyFileName = GetPluginFileName(true);
            try
            {
                // Takes an assembly name, not a path, which is why GetPluginFileName strips a .dll
                // extension.
                return Assembly.Load(pluginAssemblyFileName);
            }
            catch (FileNotFoundException ex)
            {
                // no plug-in found
                mLogger.LogError<PluginDiscoveryService>(ShellLoggerConsts.SHELL, ex, "Plugin file is not found: " + pluginAssemblyFileName);
                // Both failure kinds are logged and return null, which LoadPlugin reports as
                // false.
                return null;
            }
            catch (Exception ex)
            {
                mLogger.LogError<PluginDiscoveryService>(ShellLoggerConsts.SHELL, ex, "Plugin discovery - failed to load plugin " + pluginAssemblyFileName);
                return null;
            }
        }

        /// <summary>
        /// Gets plugin service from plugin assembly
        /// </summary>
        protected internal virtual IPluginService GetPluginService(Assembly pluginAssembly, IDIContainer container)
        {
            // get plugin entry point service. The class must implement IPulginService interfaceand have public ctor with IDIContainer parameter. 
            var pluginServiceType = pluginAssembly.GetExportedTypes().FirstOrDefault(t => t.IsClass && !t.IsAbstract && typeof(IPluginService).IsAssignableFrom(t));
            // Picks the first public concrete type assignable to IPluginService; with several
            // candidates the assembly's type order decides.
            if (pluginServiceType == null)
            {
                throw new ApplicationException("Plugin does not implement " + typeof(IPluginService).Name + " entry point service.");
            }

            // The constructor must be public and take exactly one parameter whose type is exactly
            // IDIContainer.
            var ctor = pluginServiceType.GetConstructors().FirstOrDefault(c => c.IsPublic && c.GetParameters().Count() == 1 && c.GetParameters().First().ParameterType == typeof(IDIContainer));
            if (ctor == null)
            {
                throw new ApplicationException(string.Format("Plugin {0} missing constructor with {1} type parameter.", pluginServiceType, typeof(IDIContainer)));
            }

            // register plug-in service
            mLogger.LogDebug<PluginDiscoveryService>(ShellLoggerConsts.SHELL, string.Format("Register plugin service: {0}", pluginServiceType));
            // Passes the container to the constructor checked above.
            return Activator.CreateInstance(pluginServiceType, container) as IPluginService;
        }

        /// <summary>
        /// Verifies that plugin supports exported interfaces
        /// </summary>
        protected internal Dictionary<Type, object> VerifyExports(IDIContainer container, IEnumerable<Type> exportedInterfaces, bool throwOnError = true)
        {
            // Initial capacity only; the map grows as needed.
            var exports = new Dictionary<Type, object>(10);
            foreach (var exportedInterface in exportedInterfaces)
            {
                var attr = exportedInterface.GetCustomAttribute<ServiceExportAttribute>(false);
                var exportable = attr == null || attr.Exportable; // if no attribute exists, then verify all exports; else verify only exportable
                if (exportable)
                {
                    // verify that plugin services implement all exported services
                    var service = container.TryGetInstance(exportedInterface);
                    // With throwOnError false, an interface that resolves to null is skipped and
                    // left out of the returned map.
                    if (service == null)
                    {
                        // each exportable service must have a plugin implementation
                        if (throwOnError)
                        {
                            throw new ApplicationException("Plugin does not implement required " + exportedInterface.Name + " service.");
                        }
                    }
                    else
                    {
                        mLogger.LogDebug<PluginDiscoveryService>(ShellLoggerConsts.SHELL, "Register plugin required export " + exportedInterface.Name + " to " + service.GetType().Name);
                        // Dictionary.Add throws if the same interface appears twice in the input
                        // sequence.
                        exports.Add(exportedInterface, service);
                    }
                }
            }

            return exports;
        }

        /// <summary>
        /// This method is used by trusted plugin and the doc generator util to get the exported interface types.
        /// </summary>
        protected internal virtual IEnumerable<Type> GetExportedTypes()
        {
            var studioExportsAssembly = Assembly.Load(TORROVIO_EXPORTS_ASSEMBLY);
            // Only public interfaces count; classes and other types in the exports assembly are
            // ignored.
            var exportedInterfaces = studioExportsAssembly.GetExportedTypes().Where(t => t.IsInterface && t.IsPublic);
            // These filters are lazy, so each enumeration of the result re-runs them over the
            // loaded type array.
            exportedInterfaces = exportedInterfaces.Where(t =>
            {
                var attr = t.GetCustomAttribute<ServiceExportAttribute>(false);
                return attr == null || attr.Exportable; // if no attribute exists, then verify all exports; else verify only exportable
            });

            return exportedInterfaces;
        }

        /// <summary>
        /// Gets file name of plugin assembly.
        /// </summary>
        /// <param name="throwOnError">Throw exception on error</param>
        /// <returns></returns>
        private string GetPluginFileName(bool throwOnError)
        {
            mLogger.LogDebug<PluginDiscoveryService>(ShellLoggerConsts.SHELL, "Plugin discovery - load from application folder");

            // Load the plugin assembly name from the setting
            ShellConfigModel shellConfig;
            // Reads the "Shell" configuration; a failed load throws or yields null according to
            // throwOnError.
            if (!mConfigurationService.Load<ShellConfigModel>("Shell", out shellConfig))
            {
                if (throwOnError)
                {
                    throw new ApplicationException("Unable to load Shell Configuration.");
                }

                return null;
            }
            
            var pluginAssembly = shellConfig.PluginAssembly;
            // A null or empty setting counts as not configured.
            if (string.IsNullOrEmpty(pluginAssembly))
            {
                if (throwOnError)
                {
                    throw new ApplicationException("'" + PLUGIN_ASSEMBLY_SETTING + "' setting is not configured.");
                }

                return null;
            }

            // The setting must be a bare name: "Plugins\MyPlugin.dll" has a directory part and is
            // rejected, while "MyPlugin.dll" passes.
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(pluginAssembly)))
            {
                if (throwOnError)
                {
                    throw new ApplicationException("'" + PLUGIN_ASSEMBLY_SETTING + "' setting cannot include file path.");
                }

                return null;
            }

            // Case-insensitive: "MyPlugin.DLL" becomes "MyPlugin"; a dotted name such as
            // "My.Plugin" has extension ".Plugin" and is kept whole.
            if (Path.GetExtension(pluginAssembly).Equals(DLL_EXTENSION, StringComparison.OrdinalIgnoreCase))
            {
                pluginAssembly = Path.GetFileNameWithoutExtension(pluginAssembly);
            }
            
            mLogger.LogDebug<PluginDiscoveryService>(ShellLoggerConsts.SHELL, "Plugin discovery - " + pluginAssembly);
            return pluginAssembly;
        }
    }
}
