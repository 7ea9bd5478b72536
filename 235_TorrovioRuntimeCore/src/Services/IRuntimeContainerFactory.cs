/*
 * Contract building a DI container for a runtime package; parentRuntime is left null when there is
 * no parent.
 */
using Torrovio.Deployment.Services;
using Torrovio.Shared;
using System;

namespace Torrovio.Runtime.Core.Services
{
    public interface IRuntimeContainerFactory
    {
        IDIContainer CreateContainer(IRuntimePackage runtimePackage, IServiceProvider serviceProvider, IRuntime parentRuntime = null);
    }
}
