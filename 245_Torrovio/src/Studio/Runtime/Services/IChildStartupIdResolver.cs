/*
 * Startup ID resolver whose Initialize takes a runtime package as its source.
 */
using Torrovio.Deployment.Services;
using Torrovio.Runtime.Core.Services;

namespace Torrovio.Studio.Runtime.Services
{
    public interface IChildStartupIdResolver : IStartupIdResolver
    {
        void Initialize(IRuntimePackage package);
    }
}
