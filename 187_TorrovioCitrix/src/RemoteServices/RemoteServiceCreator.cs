/*
 * Creates remoting proxies for named services hosted in the default context's process. The proxy
 * name is the shared service prefix followed by the service type's full name. The remote services
 * in this folder reach IProjectContentService, IContextHelperService and the others this way.
 * RedirectionService recognises the same prefix and never forwards such calls.
 */
using System;
using Torrovio.Citrix.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared.Remoting.Client;
using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Citrix.RemoteServices
{

    [Service(typeof(IRemoteServiceCreator), ServiceType.Singleton, SupportedContainers.Default)]
    public class RemoteServiceCreator : IRemoteServiceCreator
    {
        private readonly IContextClientDictionary mContextClientDictionary;

        public RemoteServiceCreator(IContextClientDictionary contextClientDictionary)
        {
            mContextClientDictionary = contextClientDictionary;
        }

        public IProxyObject CreateRemoteServiceProxy(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException(nameof(serviceType));
            }

            // Every service proxy goes through the client registered under the default context
            // name, whatever the service type.
            var remotingClient = mContextClientDictionary.GetClient(CitrixConsts.DEFAULT_CONTEXT_NAME);

            var prefix = CitrixConsts.REMOTE_SERVICE_PREFIX;

            if (!remotingClient.TryCreateProxy(prefix + serviceType.FullName, out var proxy))
            {
                // The exception propagates out of each service's GetProxy before its field is
                // assigned. That field stays null, so the next call tries again.
                throw new ApplicationException($"Unable to get proxy to remote service type: {serviceType.FullName}");
            }

            return proxy;
        }
    }
}
