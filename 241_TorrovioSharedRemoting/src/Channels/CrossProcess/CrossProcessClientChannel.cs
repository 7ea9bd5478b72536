/*
 * Client end of a cross-process link. It finds a server pipe by retrying a create-and-ping
 * sequence, opens its own service host so the server can push events back, and then registers the
 * client id over the pipe. Outgoing requests go through Send, which compresses the payload, sends
 * it over the pipe and decompresses the reply. Incoming event calls arrive at OnReceive and go
 * straight to the event receiver. The pipe and host fields hold the connection state: a non-null
 * pipe means connected, and Disconnect clears both.
 */
using System;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.Threading;
using Torrovio.Shared.Remoting.Client;
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Exceptions;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Shared.Remoting.Channels.CrossProcess
{
    /// <summary>
    /// Inter-process channel for use in the <see cref="IRemotingClient"/>.
    /// </summary>
    /// <remarks>
    /// Concrete implementations of a remoting client must included a
    /// registration service.
    /// </remarks>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class CrossProcessClientChannel : IClientChannel, ICrossProcessChannel
    {
        /// <summary>
        /// Callback host created on a successful Connect with this instance as its service object.
        /// Disconnect closes it and sets it back to null.
        /// </summary>
        private IServiceHost mServiceHost;
        /// <summary>
        /// Set by WaitForConnect on the first successful ping. IsConnected tests only this field.
        /// </summary>
        private ICrossProcessPipe mServerPipe;
        private readonly IEventReceiver mEventReceiver;
        private readonly IServiceHostFactory mServiceHostFactory;
        private readonly IRemotingConfigurationService mConfigurationService;
        private readonly IRemotingCompressionService mRemotingCompressionService;

        public CrossProcessClientChannel(
            IEventReceiver eventReceiver,
            IServiceHostFactory serviceHostFactory,
            IRemotingConfigurationService configurationService,
            IRemotingCompressionService remotingCompressionService)
        {
            mEventReceiver = eventReceiver;
            mServiceHostFactory = serviceHostFactory;
            mConfigurationService = configurationService;
            mRemotingCompressionService = remotingCompressionService;
        }

        public bool IsConnected => mServerPipe != null;

        /// <summary>
        /// Connect to the server and register client id.
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="clientId"></param>
        /// <returns>Returns true if successfully.</returns>
        /// <remarks>
        /// Client will have their own service host to support callbacks.
        /// Once open, register client.
        /// </remarks>
        public bool Connect(string serverName, string clientId)
        {
            if (string.IsNullOrWhiteSpace(serverName))
            {
                throw new ArgumentNullException(nameof(serverName));
            }

            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }

            // An open host means this channel already connected, so repeated calls report success
            // without contacting the server again.
            if (mServiceHost != null)
            {
                return true;
            }

            // The order matters. The pipe must exist before registration, and the host is opened
            // before RegisterClient so the server can deliver events as soon as it knows the
            // client id.
            if (WaitForConnect(serverName))
            {
                // Create service host
                mServiceHost = mServiceHostFactory.CreateClientServiceHost(clientId, this);

                // Host ready to accept incoming event messages.
                mServiceHost.Open();

                // Register with server.
                mServerPipe.RegisterClient(clientId);
                return true;
            }

            // WaitForConnect may have assigned a pipe whose ping failed. Clearing it keeps
            // IsConnected false after a failed connect.
            mServerPipe = null;
            mServiceHost = null;

            return false;
        }

        public void Disconnect()
        {
            // A configured value of -1 means wait without limit. Any other value is taken as
            // milliseconds, so 5000 gives a five-second close timeout.
            var timeout = mConfigurationService.ClientDisconnectTimeout == -1 ?
                TimeSpan.MaxValue : TimeSpan.FromMilliseconds(mConfigurationService.ClientDisconnectTimeout);

            // The host is null if Connect never succeeded. Both fields are cleared either way, so
            // IsConnected becomes false.
            mServiceHost?.Close(timeout);
            mServiceHost = null;
            mServerPipe = null;
        }

        /*
         * Client implementation, therefore, only client message requests.
         */
        public string Send(string messageData, string logMessage = "")
        {
            if (string.IsNullOrWhiteSpace(messageData))
            {
                throw new ArgumentNullException(nameof(messageData));
            }

            // Requests need the pipe created by Connect. After Disconnect, every Send throws here.
            if (mServerPipe == null)
            {
                throw new TorrovioRemotingException("Not connected to server.");
            }

            // Compress the payload.
            var compressedData = mRemotingCompressionService.Compress(messageData, CompressionLevel.Fastest);
            
            // Send the server compressed data.
            var compressedReturn = mServerPipe.Send(compressedData);
            
            // Decompress the returned data.
            return mRemotingCompressionService.Decompress(compressedReturn);
        }

        /*
         * ICrossProcessProtocol protocol used by a channel to connect to
         * a channel object that implements <see cref="IServerChannel"/>.
         * 
         * The Receive method is called by the server to send events
         * to this client channel object.  It then connects to the
         * RemotingClient and finds the proxy object the event is
         * destined for.
         */
        public string OnReceive(string messageData)
        {
            if (string.IsNullOrWhiteSpace(messageData))
            {
                throw new ArgumentNullException(nameof(messageData));
            }

            // The event receiver returns the serialized reply for the server, or an empty string
            // when there is nothing to send back.
            return mEventReceiver.Receive(messageData);
        }

        /*
         * Based on configuration, attempt to connect to
         * a server pipe repeating until success or exhaust
         * all retries.
         */
        private bool WaitForConnect(string serverName)
        {
            var attempts = mConfigurationService.ClientConnectRetryAttempts;
            var timeout = mConfigurationService.ClientConnectRetryInterval;

            // The loop runs attempts + 1 times. A setting of 3 gives one initial try plus three
            // retries, with a sleep of the configured interval after each failure.
            for (var i = 0; i <= attempts; ++i)
            {
                try
                {
                    // This will fail if there is no server running - as designed.
                    mServerPipe = mServiceHostFactory.CreateChannelToServer(serverName);

                    // Run a task that returns Ok immediately.  No real work occurs on the
                    // server - just a simple ping to make sure its there and accepting
                    // connections.
                    mServerPipe.Ping();
                    return true;
                }
                catch { }

                Thread.Sleep(timeout);
            }

            return false;
        }
    }
}
