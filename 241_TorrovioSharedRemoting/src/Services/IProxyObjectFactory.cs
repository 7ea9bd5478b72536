/*
 * Tries to build a proxy for a remote id and client, reporting success.
 */
using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Shared.Remoting.Services
{
    public interface IProxyObjectFactory
    {
        bool TryCreateProxy(string remoteId, string clientId, out IProxyObject proxyObject);
    }
}
