/*
 * Fetches startup component identities from the remote side through a proxy for
 * IStartupIdSerializer. The proxy is created by the remote service creator on the first call and
 * reused after that. Each call invokes GetSerializedStartupIds by name with the context id and
 * deserializes the returned string into ComponentIdentity values. Dispose disposes the proxy and
 * clears it, so a later call builds a new one.
 */
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using Torrovio.Shared.Remoting.Common;
using RaltaRix.Design;
using System.Collections.Generic;

namespace Torrovio.Citrix.RemoteServices
{
    public class RemoteStartupIdResolver : IRemoteStartupIdResolver
    {
        private readonly IRemoteServiceCreator mRemoteServiceCreator;
        private readonly ISerializerService mSerializerService;
        private IProxyObject mProxy;

        public RemoteStartupIdResolver(IRemoteServiceCreator remoteServiceCreator, ISerializerService serializerService)
        {
            mRemoteServiceCreator = remoteServiceCreator;
            mSerializerService = serializerService;
        }

        public IEnumerable<ComponentIdentity> GetStartupIds()
        {
            // Passes a null context id through to the remote method.
            return GetStartupIds(null);
        }

        public IEnumerable<ComponentIdentity> GetStartupIds(string contextId)
        {
            var proxy = GetProxy();
            // The method is named with nameof, so renaming it on the interface keeps this call in
            // step; a non-string result makes the cast throw.
            var serializedStartupIds = (string)proxy.InvokeMethod(nameof(IStartupIdSerializer.GetSerializedStartupIds), contextId);
            var result = mSerializerService.Deserialize<IEnumerable<ComponentIdentity>>(serializedStartupIds);

            return result;
        }

        public void Dispose()
        {
            if (mProxy != null)
            {
                mProxy.Dispose();
                mProxy = null;
            }
        }

        private IProxyObject GetProxy()
        {
            if (mProxy != null)
            {
                return mProxy;
            }

            mProxy = mRemoteServiceCreator.CreateRemoteServiceProxy(typeof(IStartupIdSerializer));

            return mProxy;
        }
    }
}
