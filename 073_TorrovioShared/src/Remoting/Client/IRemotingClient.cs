/*
 * Contract for a disposable client that connects to a named server, reports its connection state
 * and proxy count, and tries to create proxies for remote objects by remote ID.
 */
using System;
using Torrovio.Shared.Remoting.Channels;
using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Shared.Remoting.Client
{
    public interface IRemotingClient : IDisposable
    {
        IClientChannel Channel { get; }

        string ClientId { get; }

        bool IsConnected { get; }

        int ProxyCount { get; }

        bool Connect(string serverName);

        void Disconnect();

        bool TryCreateProxy(string remoteId, out IProxyObject proxyObject);

    }
}
