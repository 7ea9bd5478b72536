/*
 * Contract returning the identities of components to start for a runtime package, with an overload
 * for one context id.
 */
using RaltaRix.Design;
using Torrovio.Deployment.Services;
using System.Collections.Generic;

namespace Torrovio.Runtime.Core.Services
{
    public interface IPackageStartupIdResolver
    {
        IEnumerable<ComponentIdentity> GetStartupIds(IRuntimePackage package);
        IEnumerable<ComponentIdentity> GetStartupIds(IRuntimePackage package, string contextId);
    }
}
