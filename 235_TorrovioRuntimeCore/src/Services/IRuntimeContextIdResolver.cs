using Torrovio.Deployment.Services;
using Torrovio.Shared;
using Torrovio.Core.Services;

namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// Resolves the context id for a runtime package.
    /// </summary>
    public interface IRuntimeContextIdResolver
    {
        /// <summary>
        /// Returns the context id for the requested package.  Will create it if it hasn't been created.
        /// </summary>
        /// <param name="runtimePackage">The runtime package.</param>
        /// <returns>The context id.</returns>
        string GetContextId(IRuntimePackage runtimePackage);
    }
}
