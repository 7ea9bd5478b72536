/*
 * Resolves diagnostics services by interface type and supplies the fixed list of service infos the
 * UI shows. A service already in the DI container is returned as is; otherwise the type is mapped
 * to an assembly file, the latest copy under the Runtime3 product is loaded, or services are
 * registered from this assembly instead, and the container is asked again. The service info list
 * and the search path service are both created on first use and reused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Shared;
using IProcessService = Torrovio.Diagnostics.Common.Services.IProcessService;
using RaltaRix.Updater;

namespace Torrovio.Robot.Diagnostics.Services
{
    [Registration(RegistrationType.Singleton, typeof(IServiceInfoContainer))]
    public class ServiceInfoContainer : IServiceInfoContainer
    {
        private List<IServiceInfo> mServiceInfos;
        private readonly IDIContainer mDiContainer;
        private IProductSearchPathService mProductSearchPathService;
        private const string PROCESS_SERVICE_ASSEMBLY = "Torrovio.Diagnostics.ProcessService.dll";
        private const string INTEGRATION_SERVICE_ASSEMBLY = "Torrovio.Diagnostics.IntegrationService.dll";
        private const string ENVIRONMENT_SERVICE_ASSEMBLY = "Torrovio.Diagnostics.EnvironmentService.dll";

        public ServiceInfoContainer(IDIContainer diContainer)
        {
            mDiContainer = diContainer;
        }

        public IEnumerable<IServiceInfo> GetServiceInfos()
        {
            // Builds the list on the first call and returns the same instance afterwards; the
            // order is process, environment, integration.
            return mServiceInfos ??
                   (mServiceInfos = new List<IServiceInfo>
                                        {
                                            new ProcessServiceInfo(),
                                            new EnvironmentServiceInfo(),
                                            new IntegrationServiceInfo(),
                                        });
        }

        public IDiagnosticsService GetDiagnosticsService(Type diagnosticsServiceType)
        {
            // Registered services are returned at once; only unregistered types go on to the
            // assembly lookup below.
            if (mDiContainer.IsAdded(diagnosticsServiceType))
            {
                return mDiContainer.GetService(diagnosticsServiceType) as IDiagnosticsService;
            }
            string assemblyName = String.Empty;
            if (diagnosticsServiceType == typeof(IProcessService))
            {
                assemblyName = PROCESS_SERVICE_ASSEMBLY;
            }
            else if (diagnosticsServiceType == typeof(IEnvironmentService))
            {
                assemblyName = ENVIRONMENT_SERVICE_ASSEMBLY;
            }
            else if (diagnosticsServiceType == typeof(IIntegrationService))
            {
                assemblyName = INTEGRATION_SERVICE_ASSEMBLY;
            }
            // Any type other than the three service interfaces leaves the name empty and throws.
            if (String.IsNullOrEmpty(assemblyName))
            {
                throw new ApplicationException($"{diagnosticsServiceType} is not a valid diagnostics service");
            }
            string assemblyLocation = GetAssemblyLocation(assemblyName);
            Assembly assembly = null;
            try
            {
                // File.Exists returns false for a null or missing path, so a file the search path
                // did not find falls back to this assembly.
                if (File.Exists(assemblyLocation))
                {
                    assembly = Assembly.LoadFrom(assemblyLocation);
                }
                else
                {
                    // the service assembly's classes stand in the one library, loaded already: its services are set up as the load would
                    assembly = typeof(ServiceInfoContainer).Assembly;
                    // The name passed has no extension, e.g. Torrovio.Diagnostics.ProcessService
                    // for the process service assembly.
                    mDiContainer.GetInstance<IAssemblyLoadedService>().LoadServices(assembly, Path.GetFileNameWithoutExtension(assemblyName));
                }
            }
            catch (Exception ex)
            {
                // Every load or registration failure is rethrown as ApplicationException, with the
                // original exception's text included.
                throw new ApplicationException($"{diagnosticsServiceType} failed to load assembly due to the following exception:\n {ex}");
            }
            if (assembly == null)
            {
                throw new ApplicationException("Assembly failed to load while getting service.");
            }
            // Resolves again after loading; the as cast yields null if the registered service does
            // not implement IDiagnosticsService.
            return mDiContainer.GetService(diagnosticsServiceType) as IDiagnosticsService;
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private string GetAssemblyLocation(string assemblyName)
        {
            // Creates the search path service on first use and keeps it for later lookups.
            mProductSearchPathService ??= this.GetProductSearchPathService();
            return mProductSearchPathService.GetLatestFile("Runtime3", assemblyName);
        }

        /// <summary>
        /// Subclasses can override this to supply another search path service; it is called once
        /// per instance unless it returns null, in which case ??= calls it again on the next
        /// lookup.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        protected internal virtual IProductSearchPathService GetProductSearchPathService()
        {
            return new ProductSearchPathService();
        }
    }
}
