using System;
using RaltaRix.TypeManagement;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.Services;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.Core.ServiceManagement
{
    /// <summary>
    /// Registers the services needed to load all other services, and the container loader itself
    /// </summary>
    public class BootstrapServiceLoader : IBootstrapServiceLoader
    {
        #region Methods

        /// <summary>
        ///     Registers the bootstrap services, each only where it is not added yet, and returns the container loader.
        /// </summary>
        public IContainerLoader LoadBootstrapServices(IDIContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            if (!container.Registered)
            {
                container.RegisterCoreServices();
            }

            // the assembly helper reads types through a type resolution service of its own: the container's (its [Service] class
            // for three interfaces, one instance) comes with the load, which initializes it
            if (!container.IsAdded(typeof(IAssemblyHelperService)))
            {
                container.AddSingleton<IAssemblyHelperService>(() => new AssemblyHelperService(new TypeResolutionService(container), container.GetInstance<ILogger>()));
            }
            AddIfMissing<IAssemblyQualificationService, AssemblyQualificationService>(container);
            AddIfMissing<IAssemblyLoaderService, AssemblyLoaderService>(container);
            AddIfMissing<IServiceLibraryCreator, ServiceLibraryCreator>(container);
            AddIfMissing<IKnownFolderService, KnownFolderService>(container);
            AddIfMissing<IContainerLoader, ContainerLoader>(container);

            // the service library creator reads the assemblies through these, one loader for each read (it disposes it)
            if (!container.IsAdded(typeof(IReflectionOnlyAssemblyLoader)))
            {
                container.AddTransient<IReflectionOnlyAssemblyLoader, ReflectionOnlyAssemblyLoader>();
                container.AddTransient<IReflectionOnlyAssembly, ReflectionOnlyAssembly>();
            }

            return container.GetInstance<IContainerLoader>();
        }

        private static void AddIfMissing<TInterface, TImplementation>(IDIContainer container)
            where TImplementation : class, TInterface
        {
            if (!container.IsAdded(typeof(TInterface)))
            {
                container.AddSingleton<TInterface, TImplementation>();
            }
        }

        #endregion
    }
}
