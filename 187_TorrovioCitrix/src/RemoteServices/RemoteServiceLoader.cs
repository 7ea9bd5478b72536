/*
 * Registers the remote-backed service implementations in a runtime container in one step. Each
 * registration maps a core service interface to the class that forwards its calls through remoting
 * proxies. All are singletons, so each container shares one instance, and therefore one proxy and
 * one cache, per service.
 */
using System;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Contexts;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;

namespace Torrovio.Citrix.RemoteServices
{
    [Service(typeof(IRemoteServiceLoader), ServiceType.Singleton, SupportedContainers.Runtime | SupportedContainers.Interface)]
    public class RemoteServiceLoader : IRemoteServiceLoader
    {
        public void LoadRemoteServices(IDIContainer runtimeContainer)
        {
            if (runtimeContainer is null)
            {
                throw new ArgumentNullException(nameof(runtimeContainer));
            }

            // Each remote class takes IRemoteServiceCreator and other services through its
            // constructor, so those must be resolvable from this container.
            // RemoteScriptTypeLoader, for example, also needs IAssemblyLoaderService,
            // IScriptAssemblyHelper and ILogger.
            runtimeContainer.AddSingleton<IScriptTypeLoader, RemoteScriptTypeLoader>();
            runtimeContainer.AddSingleton<IStartupIdResolver, RemoteStartupIdResolver>();
            runtimeContainer.AddSingleton<IProjectContentService, RemoteProjectContentService>();
            runtimeContainer.AddSingleton<IContextHelperService, RemoteContextHelperService>();
            runtimeContainer.AddSingleton<IScopedAutomationHelper, RemoteScopedAutomationHelper>();
            runtimeContainer.AddSingleton<IAlternativeDesignComponentProvider, RemoteAlternativeDesignComponentProvider>();
        }
    }
}
