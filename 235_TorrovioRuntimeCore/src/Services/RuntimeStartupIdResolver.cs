/*
 * Resolves startup component identities in the runtime container. Each call fetches the current
 * runtime package from the DI provider and passes it to the package-level resolver. The context-id
 * overload forwards the id unchanged along with the package. Because the package is looked up per
 * call rather than in the constructor, a package registered after this service is created is still
 * used.
 */
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using RaltaRix.Design;
using System.Collections.Generic;

namespace Torrovio.Runtime.Core.Services
{
    [Service(typeof(IStartupIdResolver), SupportedContainers = SupportedContainers.Runtime)]
    public class RuntimeStartupIdResolver : IStartupIdResolver
    {
        private readonly IDIProvider mDiProvider;
        private readonly IPackageStartupIdResolver mPackageStartupIdResolver;

        public RuntimeStartupIdResolver(IDIProvider diProvider, IPackageStartupIdResolver packageStartupIdResolver)
        {
            mDiProvider = diProvider;
            mPackageStartupIdResolver = packageStartupIdResolver;
        }

        public IEnumerable<ComponentIdentity> GetStartupIds()
        {
            var package = mDiProvider.GetInstance<IRuntimePackage>();
            return mPackageStartupIdResolver.GetStartupIds(package);
        }

        public IEnumerable<ComponentIdentity> GetStartupIds(string contextId)
        {
            var package = mDiProvider.GetInstance<IRuntimePackage>();
            return mPackageStartupIdResolver.GetStartupIds(package, contextId);
        }
    }
}
