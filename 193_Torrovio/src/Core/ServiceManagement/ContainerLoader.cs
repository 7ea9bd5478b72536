/*
 * Fills a dependency-injection container with the services described by a service library. Each
 * library entry names an assembly, the classes in it and the interfaces each class serves as a
 * singleton or a transient. The library comes from GetLibrary, which caches it after reading a
 * JSON resource from a cache assembly or rebuilding it through IServiceLibraryCreator. The loading
 * methods resolve each assembly and class, filter entries by the requested container flags and
 * register them, then pass the collected startup types to InitializeTypes, which always runs the
 * legacy initializer first. Promotion copies instances from another container beforehand, so that
 * those interfaces are excluded from normal registration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.ServiceManagement.Models;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using ServicePromotionMode = Torrovio.RaltaRix.ServicePromotionMode;
using SupportedContainers = Torrovio.RaltaRix.SupportedContainers;


namespace Torrovio.Core.ServiceManagement
{
    /// <summary>
    /// Class for loading all internal services
    /// </summary>
    public class ContainerLoader : IContainerLoader, IDisposable
    {
        #region Fields

        /// <summary>
        /// Resolves assemblies by name for library entries and loads the cache assembly by path;
        /// LoadAssembly turns its failures into null.
        /// </summary>
        private readonly IAssemblyLoaderService mAssemblyLoader;

        /// <summary>
        /// Builds a library from the install folder when no cached one can be read, or from a
        /// single assembly for the assembly-name overload.
        /// </summary>
        private readonly IServiceLibraryCreator mServiceLibraryCreator;

        /// <summary>
        /// Supplies the install folder: both where the cache assembly is looked for and what is
        /// scanned when the library is rebuilt.
        /// </summary>
        private readonly IKnownFolderService mKnownFolderService;

        private readonly ISerializerService mSerializerService;

        /// <summary>
        /// Used only to check that the cache assembly exists before trying to load it.
        /// </summary>
        private readonly IFileService mFileService;

        private readonly ILogger mLogger;

        /// <summary>
        /// Filled once by GetLibrary and reused by every later load through this instance; Dispose
        /// clears it so the next GetLibrary reads or rebuilds it again.
        /// </summary>
        private ServiceLibrary mServiceLibrary;

        #endregion

        #region  Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerLoader"/> class.
        /// </summary>
        /// <param name="assemblyLoader">The assembly loader.</param>
        /// <param name="serviceLibraryCreator">The service library creator.</param>
        /// <param name="knownFolderService">The known folder service.</param>
        /// <param name="serializerService">The serializer service.</param>
        /// <param name="fileService">The file service.</param>
        /// <param name="logger">The logger.</param>
        public ContainerLoader(IAssemblyLoaderService assemblyLoader, IServiceLibraryCreator serviceLibraryCreator,
            IKnownFolderService knownFolderService, ISerializerService serializerService, IFileService fileService,
            ILogger logger)
        {
            mAssemblyLoader = assemblyLoader;
            mServiceLibraryCreator = serviceLibraryCreator;
            mKnownFolderService = knownFolderService;
            mSerializerService = serializerService;
            mFileService = fileService;
            mLogger = logger;
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Loads all internal services for the supplied container type.
        /// </summary>
        public void LoadContainerServices(IDIContainer container, SupportedContainers supportedContainers)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            mLogger.LogInformation<ContainerLoader>(RuntimeLoggerConsts.RUNTIME, $"Loading services for {supportedContainers}");

            // The first call reads or rebuilds the library; later calls reuse the cached one.
            var library = GetLibrary();

            // Goes through the overload that takes a library, which adds its own null check before
            // the shared loading path.
            LoadContainerServices(container, library, supportedContainers);
        }

        /// <summary>
        ///     Loads all internal services for the supplied container type from an assembly that is not part of the service
        ///     libray.
        /// </summary>
        public void LoadContainerServices(IDIContainer container, string assemblyName, SupportedContainers supportedContainers)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            // Null and empty names are both rejected, and both are reported as
            // ArgumentNullException.
            if (String.IsNullOrEmpty(assemblyName))
            {
                throw new ArgumentNullException("assemblyName");
            }

            // This library is not cached and holds at most this one assembly. It holds none when
            // the assembly is unmarked, has no service classes or cannot be read; loading then
            // registers nothing but still runs the legacy initializer.
            var library = mServiceLibraryCreator.CreateLibraryForAssembly(assemblyName);

            InternalLoadContainerServices(container, library, supportedContainers);
        }

        /// <summary>
        ///     Loads all internal services for the supplied library.
        /// </summary>
        public void LoadContainerServices(IDIContainer container, ServiceLibrary library,
            SupportedContainers supportedContainers)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            if (library == null)
            {
                throw new ArgumentNullException("library");
            }

            InternalLoadContainerServices(container, library, supportedContainers);
        }

        /// <summary>
        /// Loads all internal services for the supplied container type, while promoting the promotable services from the supplied container.
        /// </summary>
        /// <param name="container">Container.</param>
        /// <param name="supportedContainers">Supported containers.</param>
        /// <param name="promoteFromContainer">Container from which promotable services will be promoted.</param>
        /// <exception cref="System.ArgumentNullException">container</exception>
        /// <exception cref="System.ArgumentNullException">promoteFromContainer</exception>
        public void LoadContainerServices(IDIContainer container, SupportedContainers supportedContainers, IDIContainer promoteFromContainer)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            if (promoteFromContainer == null)
            {
                throw new ArgumentNullException("promoteFromContainer");
            }

            var library = GetLibrary();

            // Promotion runs before loading so that every interface it registered can be excluded.
            // Without the exclusion, the normal pass would register those interfaces again from
            // their own classes.
            var promotedTypes = PromoteServices(container, library, promoteFromContainer);

            InternalLoadContainerServices(container, library, supportedContainers, promotedTypes);
        }

        /// <summary>
        ///     Loads the specified service classes for the supplied container type.
        /// </summary>
        public void PrimeContainerServices(IDIContainer container, IEnumerable<Type> types,
            SupportedContainers supportedContainers)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            // An empty sequence is rejected just like null, through the same
            // ArgumentNullException.
            if ((types == null) || !types.Any())
            {
                throw new ArgumentNullException("types");
            }

            mLogger.LogInformation<ContainerLoader>(RuntimeLoggerConsts.RUNTIME, $"Priming services for {supportedContainers} and {String.Join(", ", types.Select(t => t.Name))}");

            var library = GetLibrary();

            foreach (var type in types)
            {
                // Finds the first class serving this interface in any assembly of the library; an
                // interface that no class serves is skipped silently.
                var classEntry = GetClassEntry(library, type, out ServiceAssemblyEntry assemblyEntry);

                if (classEntry == null)
                {
                    continue;
                }

                // A failed load has already been logged by LoadAssembly and leaves this type
                // unregistered.
                var assm = LoadAssembly(assemblyEntry.AssemblyName);

                if (assm != null)
                {
                    // An empty exclusion list registers every matching interface of the class, not
                    // only the one asked for. Priming initializes nothing;
                    // InitializeContainerServices runs the initializers for the types handed to
                    // it.
                    LoadClassServices(assm, classEntry, container, supportedContainers, new Type[] { },
                        out IEnumerable<Type> typesToInit);
                }
            }
        }

        /// <summary>
        ///     Initializes the specified service classes for the supplied container type.
        /// </summary>
        public void InitializeContainerServices(IDIContainer container, IEnumerable<Type> types)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            if ((types == null) || !types.Any())
            {
                throw new ArgumentNullException("types");
            }

            // Also runs the legacy initializer before the given types, so each call repeats it.
            InitializeTypes(container, types);
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose()
        {
            // Only the cached library is dropped; the injected services are left as they are, and
            // a later load reads or rebuilds the library again.
            mServiceLibrary = null;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Gets the service library.
        /// </summary>
        /// <returns>The service library.</returns>
        protected internal ServiceLibrary GetLibrary()
        {
            if (mServiceLibrary == null)
            {
                // The cache assembly is expected directly in the install folder, under the file
                // name from ResourceCachesConsts.
                var cachesDllPath = Path.Combine(mKnownFolderService.InstallFolder, ResourceCachesConsts.CACHE_DLL);
                if (mFileService.FileExists(cachesDllPath))
                {
                    try
                    {
                        var cachesDll = mAssemblyLoader.LoadFile(cachesDllPath);
                        // The resource is addressed as the cache project name joined by a dot to
                        // the resource file base name, and the entry inside it by the service
                        // library key.
                        var json = cachesDll.GetResourceString($"{ResourceCachesConsts.CACHE_PROJECT}.{ResourceCachesConsts.RESOURCE_FILE_NAME}", ResourceCachesConsts.SERVICE_LIBRARY_RESOURCE);
                        // An empty or missing resource leaves the field null, which sends control
                        // to the rebuild below, just as a failure does.
                        if (!String.IsNullOrEmpty(json))
                        {
                            mServiceLibrary = mSerializerService.Deserialize<ServiceLibrary>(json);
                            mLogger.LogInformation<ContainerLoader>(RuntimeLoggerConsts.RUNTIME, $"Service Library loaded from: '{cachesDllPath}'");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure to load the cache assembly, read the resource or deserialize
                        // it is logged and swallowed, so the rebuild below can still run.
                        mLogger.LogError<ContainerLoader>(RuntimeLoggerConsts.RUNTIME, ex,$"Error loading Service Library from cache resource dll: '{cachesDllPath}'");
                    }
                }
                else
                {
                    mLogger.LogDebug<ContainerLoader>(RuntimeLoggerConsts.RUNTIME,  $"Cache resource dll not found: '{cachesDllPath}'");
                }

                // Reached when the cache file is missing, empty or unreadable. Rebuilding scans
                // the install folder, and ServiceLibraryCreator.CreateLibrary throws when that
                // folder does not exist; that error reaches the caller uncaught.
                if (mServiceLibrary == null)
                {
                    mLogger.LogInformation<ContainerLoader>(RuntimeLoggerConsts.RUNTIME, "Rebuilding Service Library from binaries...");

                    mServiceLibrary = mServiceLibraryCreator.CreateLibrary(mKnownFolderService.InstallFolder);
                }
            }

            return mServiceLibrary;
        }

        #endregion

        #region Internal methods
        /// <summary>
        /// Promotes the services.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="library">The library.</param>
        /// <param name="promoteFromContainer">The promote from container.</param>
        private IEnumerable<Type> PromoteServices(IDIContainer container, ServiceLibrary library, IDIContainer promoteFromContainer)
        {
            // Collects every interface that got a forwarded registration, in order, with repeats
            // when several classes list the same interface.
            var promotedTypes = new List<Type>();

            if (promoteFromContainer != null)
            {
                foreach (var asmEntry in library.AssemblyEntries)
                {
                    var assm = LoadAssembly(asmEntry.AssemblyName);

                    if (assm == null)
                    {
                        continue;
                    }

                    foreach (var thisClassEntry in asmEntry.ClassEntries)
                    {
                        // Only entries marked Promote count. Their container flags are not
                        // checked, so promotion ignores which container kinds an entry supports.
                        var promoteSingletons = thisClassEntry.SingletonEntries.Where(e => e.PromotionMode == ServicePromotionMode.Promote);

                        if (promoteSingletons.Any())
                        {
                            var promoteSingletonDependencyTypes = LoadServiceInterfaceTypes(promoteSingletons);

                            foreach (var promoteType in promoteSingletonDependencyTypes)
                            {
                                // An interface the other container cannot supply stays out of the
                                // list, so the normal loading pass still registers it from its own
                                // class.
                                var instance = promoteFromContainer.TryGetInstance(promoteType);
                                if (instance != null)
                                {
                                    // The factory returns the instance taken from the other
                                    // container, so both containers share one object. Because
                                    // instance is declared inside the loop, each factory keeps its
                                    // own value.
                                    container.AddSingleton(promoteType, () => instance);
                                    promotedTypes.Add(promoteType);
                                }
                            }
                        }

                        var promoteTransients = thisClassEntry.TransientEntries.Where(e => e.PromotionMode == ServicePromotionMode.Promote);

                        if (promoteTransients.Any())
                        {
                            var promoteTransientDependencyTypes = LoadServiceInterfaceTypes(promoteTransients);

                            foreach (var promoteType in promoteTransientDependencyTypes)
                            {
                                var instance = promoteFromContainer.TryGetInstance(promoteType);
                                if (instance != null)
                                {
                                    // Registered as a transient, yet the factory hands out the
                                    // same fetched instance on every resolve.
                                    container.AddTransient(promoteType, () => instance);
                                    promotedTypes.Add(promoteType);
                                }
                            }
                        }
                    }
                }
            }

            return promotedTypes;
        }

        /// <summary>
        ///     Loads the container services.
        /// </summary>
        private void InternalLoadContainerServices(IDIContainer container, ServiceLibrary library,
            SupportedContainers supportedContainers, IEnumerable<Type> serviceTypesToExclude = null)
        {
            mLogger.LogInformation<ContainerLoader>(RuntimeLoggerConsts.RUNTIME, $"Loading services for {supportedContainers}");

            // Startup types from every class are gathered first and initialized together only
            // after all assemblies are registered, so an initializer can resolve services from
            // classes loaded later in the loop.
            var initTypes = new List<Type>();

            foreach (var asmEntry in library.AssemblyEntries)
            {
                // An assembly that cannot be loaded is logged and skipped; the rest of the library
                // still loads.
                var assm = LoadAssembly(asmEntry.AssemblyName);

                if (assm == null)
                {
                    continue;
                }

                foreach (var thisClassEntry in asmEntry.ClassEntries)
                {
                    LoadClassServices(assm, thisClassEntry, container, supportedContainers, serviceTypesToExclude,
                        out IEnumerable<Type> typesToInit);

                    initTypes.AddRange(typesToInit);
                }
            }

            InitializeTypes(container, initTypes);
        }

        /// <summary>
        ///     Loads the assembly.
        /// </summary>
        private IAssembly LoadAssembly(string assemblyName)
        {
            try
            {
                return mAssemblyLoader.LoadByName(assemblyName);
            }
            catch (Exception ex)
            {
                // Returning null instead of rethrowing lets callers skip one broken assembly
                // without aborting the whole load.
                mLogger.LogError<ContainerLoader>(RuntimeLoggerConsts.RUNTIME, ex, $"Error loading assembly: {assemblyName}");

                return null;
            }
        }

        /// <summary>
        ///     Loads the class services.
        /// </summary>
        private void LoadClassServices(IAssembly assembly, ServiceClassEntry classEntry, IDIContainer container,
            SupportedContainers supportedContainers, IEnumerable<Type> serviceTypesToExclude,
            out IEnumerable<Type> typesToInitialize)
        {
            // Assigned before any early return, so callers can add the result without a null
            // check.
            typesToInitialize = new List<Type>();

            // HasFlag keeps an entry only when its flags contain every flag of the request. An
            // entry for A|B passes a request for A but not one for A|C. Asking for All skips the
            // filter, so entries with any flags load.
            var singletonEntries = supportedContainers != SupportedContainers.All
                ? classEntry.SingletonEntries.Where(e => e.SupportedContainers.HasFlag(supportedContainers))
                : classEntry.SingletonEntries;

            var transientEntries = supportedContainers != SupportedContainers.All
                ? classEntry.TransientEntries.Where(e => e.SupportedContainers.HasFlag(supportedContainers))
                : classEntry.TransientEntries;

            // A class with nothing for this container is skipped before its type is resolved, so
            // no error is logged for it.
            if (!singletonEntries.Any() && !transientEntries.Any())
            {
                return;
            }

            // A null type or an unloadable class is logged, and the whole class is dropped, its
            // transients included.
            var serviceClassType = assembly.GetType(classEntry.TypeName);
            if (serviceClassType == null || !IsLoadable(serviceClassType))
            {
                mLogger.LogError<ContainerLoader>(RuntimeLoggerConsts.RUNTIME,
                    $"Error loading service class type: {classEntry.TypeName} Assembly: {assembly.FullName}");

                return;
            }

            // Interfaces already registered by promotion are excluded here, for singletons and
            // transients alike.
            var singletonTypes = LoadServiceInterfaceTypes(singletonEntries, serviceTypesToExclude);
            if (singletonTypes.Any())
            {
                // Stays true only when this call registers the singleton itself; it decides both
                // the registration and whether the class gets initialized.
                var isNotAdded = true;
                // a singleton of several interfaces too: a later load (the studio's plug-in) meets it again, and the interfaces
                // the earlier load did not take resolve to the one instance that load registered (and initialized)
                var registeredType = singletonTypes.Any(container.IsAdded) ? container.GetRegisteredServices()
                    .FirstOrDefault(s => s.ImplementingType == serviceClassType && singletonTypes.Contains(s.ServiceType))?.ServiceType : null;
                // Example: interfaces I1 and I2 where an earlier load registered only I1 for this
                // class. Then registeredType is I1, and I2 is added as a singleton resolving to
                // container.GetInstance(I1). When every interface is already registered to other
                // classes, nothing is added and this class is neither registered nor queued here.
                if (singletonTypes.All(container.IsAdded) || registeredType != null)
                {
                    isNotAdded = false;
                    singletonTypes.Where(t => !container.IsAdded(t)).ToList().ForEach(t => container.AddSingleton(t, () => container.GetInstance(registeredType)));
                    // The debug line is written only for a primary container.
                    if (container.Primary)
                    {
                        mLogger.LogDebug<ContainerLoader>(RuntimeLoggerConsts.RUNTIME,
                            $"Singleton service already registered - Interface: {string.Join(", ", singletonTypes)} Service: {serviceClassType.FullName}");
                    }
                }

                if (isNotAdded)
                {
                    // One registration covers all the interfaces, so they resolve to a single
                    // instance of the class.
                    container.AddSingleton(singletonTypes, serviceClassType);

                    singletonTypes.ForEach(t => mLogger.LogDebug<ContainerLoader>(RuntimeLoggerConsts.RUNTIME,
                        $"Singleton service registered - Interface: {t.FullName} Service: {serviceClassType.FullName}"));
                }

                if (isNotAdded || !container.Primary)
                {
                    /*
                     Only run the startup initializations if the singleton was registered in this load or 
                        the container isn't primary.
                     */
                    if (typeof(IStartupInitialization).IsAssignableFrom(serviceClassType))
                    {
                        (typesToInitialize as List<Type>).Add(singletonTypes.FirstOrDefault());
                    }
                }
            }
            // Transients skip the already-registered check, so every matching interface is added
            // again on each load. Transients are never queued for startup initialization.
            var transientTypes = LoadServiceInterfaceTypes(transientEntries, serviceTypesToExclude);

            foreach (var type in transientTypes)
            {
                container.AddTransient(type, serviceClassType);
                mLogger.LogDebug<ContainerLoader>(RuntimeLoggerConsts.RUNTIME,
                    $"Transient service registered - Interface: {type.FullName} Service: {serviceClassType.FullName}");
            }
        }

        /// <summary>
        /// False for a class whose fields, bases or methods name WPF types where WPF is missing (Mono):
        /// such a class is found but cannot be loaded.
        /// </summary>
        private static bool IsLoadable(Type type)
        {
            try
            {
                // its fields and bases first: asking the methods of a class that cannot be laid out fails harder
                return typeof(object).IsAssignableFrom(type)
                    && type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null;
            }
            catch (TypeLoadException)
            {
                // Only TypeLoadException counts as unloadable; any other exception from reflection
                // propagates to the caller.
                return false;
            }
        }

        /// <summary>
        /// Gets the class entry.
        /// </summary>
        /// <param name="library">The library.</param>
        /// <param name="interfaceType">Type of the interface.</param>
        /// <param name="assemblyEntry">The assembly entry.</param>
        /// <returns></returns>
        private ServiceClassEntry GetClassEntry(ServiceLibrary library, Type interfaceType, out ServiceAssemblyEntry assemblyEntry)
        {
            // Matching is by full type name against both entry lists. The first class in library
            // order wins, so an interface served by two classes resolves to the earlier one.
            foreach (var asmEntry in library.AssemblyEntries)
            {
                var entry = asmEntry.ClassEntries.FirstOrDefault(c =>
                    c.TransientEntries.Any(e => e.TypeName == interfaceType.FullName) ||
                    c.SingletonEntries.Any(e => e.TypeName == interfaceType.FullName));

                if (entry != null)
                {
                    assemblyEntry = asmEntry;

                    return entry;
                }
            }

            // Set to null whenever no class matches, so the out parameter is assigned on every
            // path.
            assemblyEntry = null;

            return null;
        }

        /// <summary>
        /// Loads the service interface types.
        /// </summary>
        /// <param name="entries">The entries.</param>
        /// <returns></returns>
        private IEnumerable<Type> LoadServiceInterfaceTypes(IEnumerable<ServiceInterfaceEntry> entries, IEnumerable<Type> excludeTypes = null)
        {
            var types = new List<Type>();

            foreach (var inEntry in entries)
            {
                // An interface may live in a different assembly from its class, so its own
                // assembly is loaded by the name stored in the entry; a failure drops only that
                // interface.
                var assm = LoadAssembly(inEntry.AssemblyName);
                if (assm == null)
                {
                    continue;
                }

                var type = assm.GetType(inEntry.TypeName);
                if (type != null)
                {
                    // Excluded types are dropped without logging; only names that fail to resolve
                    // are logged.
                    if (excludeTypes == null || !excludeTypes.Contains(type))
                    {
                        types.Add(type);
                    }
                }
                else
                {
                    mLogger.LogError<ContainerLoader>(RuntimeLoggerConsts.RUNTIME,
                        $"Error loading service interface type: {inEntry.TypeName} Assembly: {assm.FullName}");
                }
            }

            return types;
        }

        /// <summary>
        /// Initializes the types.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="typesToInitialize">The types to initialize.</param>
        /// <exception cref="FileLoadException">A file needed by a startup initialization could not be loaded.</exception>
        private void InitializeTypes(IDIProvider provider, IEnumerable<Type> typesToInitialize)
        {
            // always initialize the legacy code first
            var legacyInitializer = provider.GetInstance<ILegacyStartupInitialization>();
            // Resolved and run on every call, even when there are no types to initialize.
            legacyInitializer.Initialize();

            // now initialize new code.
            if (typesToInitialize != null)
            {
                // Types run in the order given, and the first failing initializer stops the rest,
                // because both handlers log and rethrow.
                typesToInitialize.ForEach(t =>
                {
                    try
                    {
                        // Resolved through the interface type queued by LoadClassServices, so this
                        // is the registered singleton itself.
                        var type = provider.GetInstance(t);
                        // A type that does not implement IStartupInitialization is resolved but
                        // not initialized.
                        if (type is IStartupInitialization)
                        {
                            (type as IStartupInitialization).Initialize();
                        }
                    }
                    catch (FileLoadException fileLoadException)
                    {
                        // A FileLoadException gets its own log entry naming the missing file, then
                        // is rethrown unchanged.
                        mLogger.LogError<ContainerLoader>(RuntimeLoggerConsts.RUNTIME, fileLoadException, $"Startup file load initialization error: {fileLoadException.Message}; missing file - {fileLoadException.FileName}, type - {t}");

                        throw;
                    }
                    catch (Exception e)
                    {
                        mLogger.LogError<ContainerLoader>(RuntimeLoggerConsts.RUNTIME, e, $"Startup {t.Name} initialization error: {e.Message}, type - {t}");

                        throw;
                    }
                });
            }
        }

        #endregion
    }
}
