/*
 * Top-level client object that ties a generated client id to the dispatcher and the proxy store.
 * Connect and Disconnect go through the dispatcher with that id, and the result is tracked in
 * IsConnected. Creating proxies is allowed only while connected and is delegated to the proxy
 * object factory. Disconnecting, directly or through Dispose, also empties the proxy store.
 */
using System;
using Torrovio.Shared.Remoting.Channels;
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Shared.Remoting.Client
{
    /// <summary>
    /// Concrete implementation of a remoting client.
    /// </summary>
    public class RemotingClient : IRemotingClient, IDisposable
    {
        private readonly IProxyObjectFactory mProxyObjectFactory;
        private readonly IDispatcher mDispatcher;
        private readonly IProxyDictionary mProxyDictionary;
        private readonly ILogger mLogger;

        /*
         * Each client owns a Dispatcher and IProxyDictionary.
         * These are all created by the factory and injected into the client
         * contructor.
         * 
         * Concrete implementations are free to choose how to connect
         * to Remoting Service and pass to RemotingClient via Dispatcher.
         */

        public RemotingClient(IProxyObjectFactory proxyObjectFactory, IDispatcher dispatcher, IProxyDictionary proxyDictionary, ILogger logger)
        {
            mProxyObjectFactory = proxyObjectFactory;
            mDispatcher = dispatcher;
            mProxyDictionary = proxyDictionary;
            mLogger = logger;
            // A new GUID per instance, so every client object presents a distinct id to the server
            // and to the Dispatcher's duplicate check.
            ClientId = Guid.NewGuid().ToString();
        }

        public IClientChannel Channel => mDispatcher.Channel;

        public string ClientId { get; }

        /// <summary>
        /// Only code in this assembly can change the state. Connect and Disconnect keep it in step
        /// with the dispatcher's result.
        /// </summary>
        public bool IsConnected { get; internal set; }

        public int ProxyCount => mProxyDictionary.Count;

        /// <summary>
        /// Connect to the server via the client channel specified.
        /// </summary>
        /// <param name="serverName"></param>
        /// <returns>
        /// Returns true if the client is connected.
        /// </returns>
        public bool Connect(string serverName)
        {
            if (string.IsNullOrWhiteSpace(serverName))
            {
                throw new ArgumentNullException(nameof(serverName));
            }

            // Repeated Connect calls while connected return true with a warning and do not contact
            // the server.
            if (IsConnected)
            {
                mLogger.LogWarning<RemotingClient>(RemotingLoggerConstants.Remoting, $"Connect called on remoting client Id: {ClientId} but already connected.");
                return true;
            }

            /*
             * The Dispatcher will pass the message to connect to
             * the underlying remoting client channel.
             */

            IsConnected = mDispatcher.Connect(serverName, ClientId);

            if (IsConnected)
            {
                mLogger.LogDebug<RemotingClient>(RemotingLoggerConstants.Remoting, $"Remoting client Id: {ClientId} connected to Server: {serverName}");
            }
            else
            {
                mLogger.LogError<RemotingClient>(RemotingLoggerConstants.Remoting, $"Remoting client Id: {ClientId} failed to connect Server: {serverName}");
            }

            return IsConnected;
        }

        /// <summary>
        /// Instruct the server to disconnect this client.
        /// </summary>
        public void Disconnect()
        {
            if (!IsConnected)
            {
                mLogger.LogWarning<RemotingClient>(RemotingLoggerConstants.Remoting, $"Disconnect called on remoting client Id: {ClientId} but not connected.");
                return;
            }

            // If the dispatcher throws, IsConnected stays true and the proxies are kept.
            mDispatcher.Disconnect(ClientId);
            IsConnected = false;
            // Local proxies are cleared after the dispatcher has disconnected, leaving ProxyCount
            // at zero.
            mProxyDictionary.RemoveAll();

            mLogger.LogDebug<RemotingClient>(RemotingLoggerConstants.Remoting, $"Remoting client Id: {ClientId} disconnected from server.");
        }

        /// <summary>
        /// Creates a proxy object from an object created on the server and returned through a call to
        /// <see cref="Dispatcher.AcquireObject(string,string,string)"/>.
        /// </summary>
        /// <param name="remoteId">The unique Id for the object on the server.</param>
        /// <param name="proxyObject">The proxy object.</param>
        /// <returns>Returns true if successful.  False otherwise.</returns>
        public bool TryCreateProxy(string remoteId, out IProxyObject proxyObject)
        {
            if (string.IsNullOrWhiteSpace(remoteId))
            {
                throw new ArgumentNullException(nameof(remoteId));
            }

            if (!IsConnected)
            {
                throw new ApplicationException($"Client is not connected to server.");
            }

            // The factory receives this client's id, so the new proxy is tied to this client. On
            // success the log records the proxy id the factory assigned.
            if (mProxyObjectFactory.TryCreateProxy(remoteId, ClientId, out proxyObject))
            {
                mLogger.LogDebug<RemotingClient>(RemotingLoggerConstants.Remoting, $"Proxy created for remote Id: '{remoteId}'.  ProxyId: {proxyObject.Id} ClientId: {ClientId}");
                return true;
            }

            mLogger.LogError<RemotingClient>(RemotingLoggerConstants.Remoting, $"Failed to create proxy remote Id: '{remoteId}'.  ClientId: {ClientId}");

            return false;
        }

        /// <summary>
        /// Dispose acts only while connected, so disposing twice or after Disconnect does nothing.
        /// </summary>
        public void Dispose()
        {
            if (IsConnected)
            {
                Disconnect();
            }
        }
    }
}
