/*
 * Creates a DI container for a context ID from a startup ID resolver; the parent runtime and the
 * runtime package default to null.
 */
using Torrovio.Deployment.Services;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;

namespace Torrovio.Studio.Runtime.Services
{
    public interface IStudioRuntimeContainerFactory
    {
        IDIContainer CreateContainer(string contextId, IStartupIdResolver startupIdResolver, bool isContext, IRuntime parentRuntime = null, IRuntimePackage runtimePackage = null);
    }
}
