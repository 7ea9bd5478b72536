/*
 * Loads the startup package from options and also reports whether shutdown should follow.
 */
using Torrovio.Deployment.Services;

namespace Torrovio.Runtime.Core.Services
{
    public interface IStartupPackageLoader
    {
        IRuntimePackage LoadStartupPackage(RuntimeOptions runtimeOptions, out bool shouldShutdown);
    }
}
