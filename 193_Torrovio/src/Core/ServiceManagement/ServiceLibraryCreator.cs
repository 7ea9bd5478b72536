/*
 * Builds a ServiceLibrary by inspecting assemblies through a reflection-only loader. An assembly
 * counts only when it carries ServiceAssemblyAttribute and has at least one class with
 * ServiceAttribute. Each such class becomes a class entry, and its attributes are sorted into
 * singleton and transient interface entries with container flags and promotion mode. Unreadable
 * assemblies and classes are logged and left out rather than failing the scan, so a library can be
 * empty; ContainerLoader caches the result and registers it into containers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.ServiceManagement.Models;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Core.ServiceManagement
{
    public class ServiceLibraryCreator : IServiceLibraryCreator
    {
        #region Fields

        private readonly IAssemblyQualificationService mAssemblyQualificationService;

        private readonly IDirectoryService mDirectoryService;

        /// <summary>
        /// Supplies a fresh reflection-only assembly loader for every assembly inspected.
        /// </summary>
        private readonly IDIProvider mDIProvider;

        private readonly ILogger mLogger;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ServiceLibraryCreator" /> class.
        /// </summary>
        public ServiceLibraryCreator(IAssemblyQualificationService assemblyQualificationService,
            IDirectoryService directoryService, IDIProvider diProvider, ILogger logger)
        {
            mAssemblyQualificationService = assemblyQualificationService;
            mDirectoryService = directoryService;
            mDIProvider = diProvider;
            mLogger = logger;
        }

        #endregion

        #region  Methods

        public ServiceLibrary CreateLibrary(string directory)
        {
            if (String.IsNullOrEmpty(directory))
            {
                throw new ArgumentNullException("directory");
            }

            // A missing folder is an error rather than an empty library, and
            // ContainerLoader.GetLibrary lets it propagate.
            if (!mDirectoryService.DirectoryExists(directory))
            {
                throw new DirectoryNotFoundException("Directory does not exist - '" + directory + "'");
            }

            var library = new ServiceLibrary();

            var files = new List<string>();

            // Both patterns are applied to the same folder and the results appended, first group
            // then second. That order fixes the order of assembly entries, and so which class
            // GetClassEntry finds first.
            files.AddRange(mDirectoryService.GetFiles(directory, "Torrovio*.dll", false));
            files.AddRange(mDirectoryService.GetFiles(directory, "RaltaRix*.dll", false));

            foreach (var filePathName in files)
            {
                mLogger.LogDebug<ServiceLibraryCreator>(RuntimeLoggerConsts.RUNTIME, $"Looking for discoverable services in '{filePathName}'");
                // The file name without extension serves both as the name to load and as the name
                // recorded in the entry.
                var assemblyName = Path.GetFileNameWithoutExtension(filePathName);

                // Assemblies that the qualification service rejects are skipped without logging.
                if (!mAssemblyQualificationService.IsValidServiceAssembly(assemblyName))
                {
                    continue;
                }

                var assemblyEntry = CreateAssemblyEntry(assemblyName);

                // Null means no service classes or a load failure that was already logged; such
                // assemblies are left out of the library.
                if (assemblyEntry != null)
                {
                    library.AssemblyEntries.Add(assemblyEntry);
                }
            }

            return library;
        }

        public ServiceLibrary CreateLibraryForAssembly(string assemblyName)
        {
            if (String.IsNullOrEmpty(assemblyName))
            {
                throw new ArgumentNullException("assemblyName");
            }

            var library = new ServiceLibrary();

            // Unlike CreateLibrary, this path does not consult the qualification service.
            var assemblyEntry = CreateAssemblyEntry(assemblyName);

            if (assemblyEntry != null)
            {
                library.AssemblyEntries.Add(assemblyEntry);
            }

            return library;
        }

        public ServiceLibrary CreateLibraryForAssembly(IReflectionOnlyAssembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            var library = new ServiceLibrary();

            // The entry is named by the simple assembly name from GetName, matching what
            // CreateLibrary takes from file names.
            var assemblyEntry = CreateAssemblyEntry(assembly, assembly.GetName().Name);

            if (assemblyEntry != null)
            {
                library.AssemblyEntries.Add(assemblyEntry);
            }

            return library;
        }

        #endregion

        #region Internal Methods

        private ServiceAssemblyEntry CreateAssemblyEntry(string assemblyName)
        {
            // The loader is disposed only when the using block ends, after the entry has been
            // built from it.
            using (var assemblyLoader = mDIProvider.GetInstance<IReflectionOnlyAssemblyLoader>())
            {
                var assembly = assemblyLoader.LoadByName(assemblyName);
                // A name the loader cannot resolve yields no entry.
                if (assembly == null)
                {
                    return null;
                }

                return CreateAssemblyEntry(assembly, assemblyName);
            }
        }

        private ServiceAssemblyEntry CreateAssemblyEntry(IReflectionOnlyAssembly assembly, string assemblyName)
        {
            IEnumerable<IReflectionOnlyType> serviceTypes;
            try
            {
                // Assemblies not marked as service assemblies are ignored entirely.
                if (!assembly.HasAttribute<ServiceAssemblyAttribute>())
                {
                    return null;
                }

                // not the diagnostics tool's services (Torrovio.Diagnostics.*): in their own assemblies they carried the diagnostics'
                // own service mark, which only the diagnostics' assembly-loaded service reads, into the diagnostics' container
                serviceTypes = assembly.GetTypesWithAttribute<ServiceAttribute>().Where(t => !t.FullName.StartsWith("Torrovio.Diagnostics."));
            }
            catch (ReflectionTypeLoadException exRTLE)
            {
                // The loader exceptions tell which dependent types failed, so each one is logged
                // separately.
                mLogger.LogError<ServiceLibraryCreator>(RuntimeLoggerConsts.RUNTIME, exRTLE, "Error loading service types from assembly: '" + assemblyName + "'");
                if (exRTLE.LoaderExceptions != null)
                {
                    foreach (var t in exRTLE.LoaderExceptions)
                    {
                        mLogger.LogError<ServiceLibraryCreator>(RuntimeLoggerConsts.RUNTIME, t, t.Message);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                mLogger.LogError<ServiceLibraryCreator>(RuntimeLoggerConsts.RUNTIME, ex, "Error loading service types from assembly: '" + assemblyName + "'");
                return null;
            }

            // An assembly with no qualifying classes gives null, so the library never holds empty
            // assembly entries.
            if (!serviceTypes.Any())
            {
                return null;
            }

            var assemblyEntry = new ServiceAssemblyEntry
            {
                AssemblyName = assemblyName
            };

            foreach (var type in serviceTypes)
            {
                // A failure in one class drops only that class while the others still enter the
                // entry, so an entry can have fewer classes than the assembly has service classes.
                try
                {
                    var classEntry = CreateClassEntry(type);
                    assemblyEntry.ClassEntries.Add(classEntry);
                }
                catch (Exception ex)
                {
                    mLogger.LogError<ServiceLibraryCreator>(RuntimeLoggerConsts.RUNTIME, ex, $"Error processing service type: '{type.FullName}' from assembly: '{assemblyName}'");
                }
            }

            return assemblyEntry;
        }

        private ServiceClassEntry CreateClassEntry(IReflectionOnlyType type)
        {
            var classEntry = new ServiceClassEntry
            {
                TypeName = type.FullName
            };

            // A class can carry several ServiceAttribute instances, one per interface it serves;
            // each becomes one interface entry.
            var attrs = type.GetAttributes<ServiceAttribute>();

            // Positional arguments win over named ones. With two or more arguments the second
            // gives the service type, and with three or more the third gives the containers;
            // otherwise the named values are read and their boxed int is cast back to the enum.
            // Example: Service(typeof(IFoo), Type = Transient) has one argument, so Type is read,
            // and the entry goes to the transients with All containers.
            foreach (var attr in attrs)
            {
                // service interface type
                var ifaceType = (Type)attr.GetConstructorParamValue(0);

                // is singleton or transient (a singleton where the attribute names only the interface)
                var serviceType = attr.ArgumentCount > 1 ? (ServiceType)attr.GetConstructorParamValue(1)
                    : (ServiceType?)(int?)NamedValue(attr, nameof(ServiceAttribute.ServiceType), nameof(ServiceAttribute.Type)) ?? ServiceType.Singleton;

                // supported container types (all where the attribute names none)
                var supportedContainers = attr.ArgumentCount > 2 ? (SupportedContainers)attr.GetConstructorParamValue(2)
                    : (SupportedContainers?)(int?)NamedValue(attr, nameof(ServiceAttribute.SupportedContainers), nameof(ServiceAttribute.Containers),
                        nameof(ServiceAttribute.ContainerFilter), nameof(ServiceAttribute.ExecuteFor)) ?? SupportedContainers.All;

                // The interface's assembly is stored by its full display name, the name
                // LoadServiceInterfaceTypes later loads it by.
                var ifaceEntry = new ServiceInterfaceEntry
                {
                    AssemblyName = ifaceType.Assembly.FullName,
                    TypeName = ifaceType.FullName,
                    SupportedContainers = supportedContainers
                };

                // Exactly four positional arguments take the promotion mode from the fourth.
                // Otherwise only an int value named PromotionMode is used, and with neither the
                // property keeps its default.
                if (attr.ArgumentCount == 4)
                {
                    ifaceEntry.PromotionMode =
                        (ServicePromotionMode)attr.GetConstructorParamValue(3); // for backward compatibility
                }
                else if (NamedValue(attr, nameof(ServiceAttribute.PromotionMode)) is int promotionMode)
                {
                    ifaceEntry.PromotionMode = (ServicePromotionMode)promotionMode;
                }

                // Every value other than Singleton, including values the enum does not name, goes
                // to the transients.
                if (serviceType == ServiceType.Singleton)
                {
                    classEntry.SingletonEntries.Add(ifaceEntry);
                }
                else
                {
                    classEntry.TransientEntries.Add(ifaceEntry);
                }
            }

            return classEntry;
        }

        // the value a [Service] attribute sets by name (Type = ..., Containers = ...), or null where it sets none
        private static object NamedValue(IReflectionOnlyAttribute attr, params string[] names)
        {
            // Names are tried in order and the first non-null value wins, so the earlier alias
            // takes precedence when an attribute sets two.
            return names.Select(attr.GetNamedArgumentValue).FirstOrDefault(v => v != null);
        }

        #endregion
    }
}
