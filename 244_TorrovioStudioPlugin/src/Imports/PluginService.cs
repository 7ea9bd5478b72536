/*
 * Sets up the plugin's service container and then loads services into it through a loader. The
 * constructor links the container's ILogger to the legacy RaltaRix diagnostics. It then finds an
 * IBootstrapServiceLoader, registering a default one if the container has none, and keeps the
 * container loader that it returns. All public methods pass the same container and Plugin scope to
 * that loader. RegisterExports must run before InitializeExports for the same types.
 */
using Torrovio.Core.ServiceManagement;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Torrovio.Studio.Plugin.Imports;

public class PluginService : IPluginService
{
    private readonly IDIContainer mContainer;

    private readonly IContainerLoader mContainerLoader;

    /// <summary>
    /// Initializes a new instance of the <see cref="PluginService" /> class.
    /// </summary>
    /// <param name="container">
    /// The DI container.
    /// </param>
    public PluginService(IDIContainer container)
    {
        // A null container throws before any other setup runs.
        mContainer = container ?? throw new ArgumentNullException();

        // The logger must be bridged before the bootstrap step. The returned logger is discarded,
        // because only the static diagnostics setup matters here.
        InitializeLegacyLogger();

        // Obtains the appropriate instance of IBootstrapServiceLoader
        // and if missing, builds it from the container
        IBootstrapServiceLoader bootstrapServiceLoader =
            mContainer.TryGetInstance<IBootstrapServiceLoader>();

        // After a default loader is registered as a singleton, later lookups in this container get
        // that same instance.
        if (bootstrapServiceLoader == null)
        {
            container.AddSingleton<IBootstrapServiceLoader, BootstrapServiceLoader>();
            bootstrapServiceLoader = container.GetInstance<IBootstrapServiceLoader>();
        }

        // Every public method uses this loader, so it must be assigned before the constructor
        // returns.
        mContainerLoader = bootstrapServiceLoader.LoadBootstrapServices(container);
    }

    /// <summary>
    /// Registers instances of contained services for the specified target types.
    /// </summary>
    /// <param name="exports">
    /// The target type of the instance to create.
    /// </param>
    public void RegisterExports(IEnumerable<Type> exports)
    {
        // An empty sequence is rejected the same way as null, as ArgumentNullException. Count()
        // may enumerate the sequence once here, before the loader enumerates it again.
        if (exports == null || exports.Count() == 0)
        {
            throw new ArgumentNullException(nameof(exports));
        }

        mContainerLoader.PrimeContainerServices(mContainer, exports, SupportedContainers.Plugin);
    }

    /// <summary>
    /// Initializes the registered exports passed. Needs to be called after RegisterExports call.
    /// </summary>
    /// <param name="exports">
    /// The exports passed.
    /// </param>
    public void InitializeExports(IEnumerable<Type> exports)
    {
        if (exports == null || exports.Count() == 0)
        {
            throw new ArgumentNullException(nameof(exports));
        }

        // This only initializes what RegisterExports has already primed.
        mContainerLoader.InitializeContainerServices(mContainer, exports);
    }

    /// <summary>
    /// Registers all container services and should be called in the AfterLoad of the PreBuiltContainerLoader.
    /// </summary>
    public void RegisterServices()
    {
        mContainerLoader.LoadContainerServices(mContainer, SupportedContainers.Plugin);
    }

    /// <summary>
    /// Initializes the legacy logger.
    /// </summary>
    /// <returns>
    /// The instance of the legacy logger.
    /// </returns>
    private ILogger InitializeLegacyLogger()
    {
        // The container must already hold an ILogger when the constructor runs.
        ILogger studioLogger = mContainer.GetInstance<ILogger>();

        // As Studio uses the legacy logger in places, bridge the interface and keep same logger instance
        global::RaltaRix.Diagnostics.Diagnostic.Initialize(studioLogger);
        return studioLogger;
    }
}
