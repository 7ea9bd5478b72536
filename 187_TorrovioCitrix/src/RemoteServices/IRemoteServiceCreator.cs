/*
 * Creates a proxy object for a remote service type.
 */
using Torrovio.Shared.Remoting.Common;
using System;

namespace Torrovio.Citrix.RemoteServices
{
    public interface IRemoteServiceCreator
    {
        IProxyObject CreateRemoteServiceProxy(Type serviceType);
    }
}
