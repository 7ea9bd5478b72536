/*
 * Contract listing runtime packages registered beneath the current one, either the direct children
 * only or the whole descendant tree. IChildRuntimeManager.Initialize takes an instance of it.
 */
using Torrovio.Deployment.Services;
using System.Collections.Generic;

namespace Torrovio.Runtime.Core.Services
{
    public interface IChildPackageProvider
    {
        /// <summary>
        /// Returns all child runtime packages registered against this package.
        /// </summary>
        IEnumerable<IRuntimePackage> GetChildPackages();

        /// <summary>
        /// Returns all child and "grandchild" runtime packages registered against the runtime and all of its decedents.
        /// </summary>
        IEnumerable<IRuntimePackage> GetAllChildPackages();
    }
}
