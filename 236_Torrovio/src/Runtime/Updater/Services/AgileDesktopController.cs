/*
 * Registers a singleton that reports whether the AgileDesktop3 product is installed, loads the
 * Agile Desktop assembly and its services into a supplied DI container on first start, and then
 * drives that service's start, stop and shutdown. StartAgileDesktop looks up the UI directory
 * through the search path service, creates the service lazily through LoadAgileDesktopService and
 * caches it for later calls. A ProductAssemblyResolver is created during loading and disposed on
 * stop, shutdown, disposal or any start failure, while the cached service survives stop and
 * shutdown. StartAgileDesktop does not check the 32-bit condition itself, so callers need
 * CanStartAgileDesktop first.
 */
using System;
using Torrovio.Core;
using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.ServiceManagement.Models;
using Torrovio.Core.Services;
using Torrovio.ProductLoader.Contracts;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using System.Diagnostics.CodeAnalysis;
using Torrovio.Updater.TypeManagement;

namespace Torrovio.Runtime.Updater.Services
{
    [Service(typeof(IAgileDesktopController),
        ServiceType.Singleton,
        SupportedContainers.Runtime |
        SupportedContainers.RuntimeLauncher | SupportedContainers.Studio)]
    public class AgileDesktopController : IAgileDesktopController, IDisposable
    {
        private const string PRODUCT_NAME = "Torrovio Robotics Agile Desktop";
        private const string AGILE_DESKTOP_ASSEMBLY = "RaltaRix.AgileDesktop.dll";
        
        private readonly ILogger mLogger;
        private readonly IContainerLoader mContainerLoader;
        private readonly IServiceLibraryCreator mServiceLibraryCreator;
        private readonly IDIProvider mDiProvider;
        private readonly IAgileDesktopSearchPathService mAgileDesktopSearchPathService;
        private readonly ISystemInformation mSystemInformation;
        /// <summary>
        /// Set by the first successful load and reused by later starts; only Dispose clears it.
        /// </summary>
        private IAgileDesktopService mAgileDesktopService;
        /// <summary>
        /// Set only inside LoadAgileDesktopService, which runs only while no service is cached, so
        /// after a stop it stays null until Dispose clears the service and a later start loads
        /// again.
        /// </summary>
        private ProductAssemblyResolver mProductAssemblyResolver;
        /// <summary>
        /// Created lazily by IsAgileDesktopAvailable and reset to null by Dispose.
        /// </summary>
        private IInstalledProductsResolver mInstalledProductsResolver;

        public AgileDesktopController(
            ILogger logger,
            IContainerLoader containerLoader,
            IServiceLibraryCreator serviceLibraryCreator,
            IDIProvider diProvider,
            IAgileDesktopSearchPathService agileDesktopSearchPathService,
            ISystemInformation systemInformation)
        {
            mLogger = logger;
            mContainerLoader = containerLoader;
            mServiceLibraryCreator = serviceLibraryCreator;
            mDiProvider = diProvider;
            mAgileDesktopSearchPathService = agileDesktopSearchPathService;
            mSystemInformation = systemInformation;
        }

        public void Dispose()
        {
            DisposeAssemblyResolver();
            mAgileDesktopService = null;
            mInstalledProductsResolver = null;
        }

        public bool IsAgileDesktopAvailable
        {
            get
            {
                // Built on the first query through the overridable factory, then reused for every
                // later query.
                mInstalledProductsResolver ??= GetInstalledProductsResolver();
                return mInstalledProductsResolver.ContainsProduct("AgileDesktop3");
            }
        }

        public string ProductName => PRODUCT_NAME;

        public bool CanStartAgileDesktop(out string message)
        {
            // This is the only condition checked here, and message is null whenever the result is
            // true.
            if (mSystemInformation.Is32BitProcess())
            {
                message = $"{PRODUCT_NAME} cannot be loaded in 32 bit mode.";
                return false;
            }

            message = null;
            return true;
        }

        public bool StartAgileDesktop(IDIContainer diContainer, object runtime)
        {
            // These checks sit outside the try block, so a null argument throws instead of being
            // logged and returning false.
            if (diContainer == null)
            {
                throw new ArgumentNullException(nameof(diContainer));
            }
            if (runtime == null)
            {
                throw new ArgumentNullException(nameof(runtime));
            }

            try
            {
                // The directory is looked up on every start, even when the service is already
                // cached.
                mAgileDesktopSearchPathService.GetUIFileDirectory(out var uiDirectory);
                // Only the first successful start loads assemblies and services; later starts call
                // Start on the cached instance.
                mAgileDesktopService ??= LoadAgileDesktopService(diContainer);
                mAgileDesktopService.Start(runtime, uiDirectory);
                return true;
            }
            catch (Exception ex)
            {
                mLogger.LogError<AgileDesktopController>(RuntimeLoggerConsts.RUNTIME, ex,
                    $"Error loading {PRODUCT_NAME} assemblies and services.");
                // Disposing clears the resolver and both cached objects, so the next start
                // attempts a full reload.
                Dispose();
                return false;
            }
        }

        public void StopAgileDesktop()
        {
            // Stop leaves the cached service in place, so a later start reuses the same instance
            // without reloading.
            mAgileDesktopService?.Stop();
            DisposeAssemblyResolver();
        }

        public void ShutdownAgileDesktop()
        {
            mAgileDesktopService?.Shutdown();
            DisposeAssemblyResolver();
        }

        [ExcludeFromCodeCoverage]
        protected virtual IAgileDesktopService LoadAgileDesktopService(IDIContainer diContainer)
        {
            // Created before the assembly load below, with the RUNTIME3 product, an x64 entry, the
            // AssemblyResolution flag and AgileDesktop3 as its arguments.
            mProductAssemblyResolver ??= new ProductAssemblyResolver(Products.RUNTIME3, ["x64"],
                AssemblyResolverFlag.AssemblyResolution, ["AgileDesktop3"]);

            var assembly = System.Reflection.Assembly.Load(new System.Reflection.AssemblyName(AGILE_DESKTOP_ASSEMBLY));
            // The reflection-only wrapper is initialized with the loaded assembly, turned into a
            // service library and loaded as WorkstationProduction services; dependencies must be
            // resolved before IAgileDesktopService is requested from the container.
            var reflectionOnlyAssembly = mDiProvider.GetInstance<IReflectionOnlyAssembly>();
            ((IReflectionOnlyAssemblyInitialize)reflectionOnlyAssembly).Initialize(assembly);
            var serviceLibrary = mServiceLibraryCreator.CreateLibraryForAssembly(reflectionOnlyAssembly);
            mContainerLoader.LoadContainerServices(diContainer, serviceLibrary, SupportedContainers.WorkstationProduction);
            diContainer.ResolveDependencies();
            return diContainer.GetInstance<IAgileDesktopService>();
        }
        
        [ExcludeFromCodeCoverage]
        internal virtual IInstalledProductsResolver GetInstalledProductsResolver()
        {
            return new InstalledProductsResolver();
        }

        private void DisposeAssemblyResolver()
        {
            // The null-conditional call and the reset to null make repeated calls do nothing after
            // the first.
            mProductAssemblyResolver?.Dispose();
            mProductAssemblyResolver = null;
        }
    }
}
