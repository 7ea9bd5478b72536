using System;
using Torrovio.Core.AssemblyServices;
using Torrovio.RaltaRix;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// A service assembly is one of the product's own assemblies (named Torrovio.* or RaltaRix.*).
    /// </summary>
    [Service(typeof(IAssemblyQualificationService), ServiceType.Singleton, SupportedContainers.All)]
    public class AssemblyQualificationService : IAssemblyQualificationService
    {
        private readonly IAssemblyHelperService mAssemblyHelperService;

        public AssemblyQualificationService(IAssemblyHelperService assemblyHelperService)
        {
            mAssemblyHelperService = assemblyHelperService;
        }

        /// <inheritdoc/>
        public bool IsValidServiceAssembly(string assemblyName)
        {
            if (string.IsNullOrEmpty(assemblyName))
            {
                return false;
            }

            return mAssemblyHelperService.IsTorrovioAssembly(assemblyName);
        }
    }
}
