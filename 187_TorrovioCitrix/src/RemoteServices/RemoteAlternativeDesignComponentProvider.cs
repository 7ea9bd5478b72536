/*
 * Answers alternative-design-component queries in a process that holds none of them locally.
 * Contains validates the identity and forwards it over a remoting proxy to the
 * IAlternativeDesignComponentProvider service. TryGet never reaches the remote side and always
 * reports nothing found. GetProxy creates the proxy on first use, and every later call reuses it.
 */
using System;
using System.ComponentModel;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared.Remoting.Common;
using RaltaRix.Design;
using Torrovio.Shared.Extensions;

namespace Torrovio.Citrix.RemoteServices
{
    public class RemoteAlternativeDesignComponentProvider : IRemoteAlternativeDesignComponentProvider
    {
        private readonly IRemoteServiceCreator mRemoteServiceCreator;
        private IProxyObject mProxy;

        public RemoteAlternativeDesignComponentProvider(IRemoteServiceCreator remoteServiceCreator)
        {
            mRemoteServiceCreator = remoteServiceCreator;
        }

        public bool Contains(ComponentIdentity designCompId)
        {
            // An empty or null identity is rejected before any proxy is made, so bad input never
            // opens a remote connection.
            if (ComponentIdentity.IsNullOrEmpty(designCompId))
            {
                throw new ArgumentNullException(nameof(designCompId));
            }

            var proxy = GetProxy();

            // The method name doubles as the remote method name, and the boxed reply is unboxed to
            // bool.
            return (bool)proxy.InvokeMethod(nameof(Contains), designCompId);
        }

        public bool TryGet(ComponentIdentity uniqueId, out IComponent comp)
        {
            // no local alternatives in the remote process
            comp = null;
            return false;
        }

        private IProxyObject GetProxy()
        {
            if (mProxy != null)
            {
                return mProxy;
            }

            // Get a proxy to the remote service
            mProxy = mRemoteServiceCreator.CreateRemoteServiceProxy(typeof(IAlternativeDesignComponentProvider));
            return mProxy;
        }
    }
}
