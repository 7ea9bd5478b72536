/*
 * Serves the server end of the cross-process channel. Open hosts a named pipe that calls back into
 * this object. OnReceive decompresses each incoming message, runs it through the distributor and
 * compresses the reply. Send pushes a message to one registered client over the channel that
 * RegisterClient opened for it. Open must run before RegisterClient, and Close drops every client
 * channel and shuts the host. The client map is locked on every access, while mServiceHost is not.
 */
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Exceptions;
using Torrovio.Shared.Remoting.Models;
using Torrovio.Shared.Remoting.Services;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using Torrovio.Shared.Remoting.Server;

namespace Torrovio.Shared.Remoting.Channels.CrossProcess
{
    public class CrossProcessServerChannel : ICrossProcessServerChannel
    {
        private IServiceHost                    mServiceHost;
        private readonly IDistributor           mDistributor;
        private readonly IReturnInfoFactory     mReturnInfoFactory;
        private readonly ISerializerService     mSerializerService;
        private readonly IServiceHostFactory    mServiceHostFactory;
        private readonly IRemotingConfigurationService mConfigurationService;
        private readonly ILogger                mLogger;
        private readonly IRemotingCompressionService mRemotingCompressionService;

        /// <summary>
        /// Maps each client id to the channel that reaches that client's own pipe host; keys are
        /// unique because RegisterClient refuses a duplicate, and every access locks on this
        /// dictionary itself.
        /// </summary>
        private readonly Dictionary<string, ICrossProcessChannel> mClientChannels = new Dictionary<string, ICrossProcessChannel>();

        public CrossProcessServerChannel(IDistributor distributor, IReturnInfoFactory returnInfoFactory,
            ISerializerService serializerService, IServiceHostFactory serviceHostFactory,
            IRemotingConfigurationService configurationService, ILogger logger, IRemotingCompressionService remotingCompressionService)
        {
            mDistributor                 = distributor;
            mReturnInfoFactory           = returnInfoFactory;
            mSerializerService           = serializerService;
            mServiceHostFactory          = serviceHostFactory;
            mConfigurationService        = configurationService;
            mLogger                      = logger;
            mRemotingCompressionService  = remotingCompressionService;
        }

        public bool Open(string serverName)
        {
            if(string.IsNullOrWhiteSpace(serverName))
            {
                throw new ArgumentNullException(nameof(serverName));
            }

            // The host is given this object, so calls arriving on the pipe come back into
            // OnReceive and RegisterClient.
            mServiceHost = mServiceHostFactory.CreateServerServiceHost(serverName, this);
            mServiceHost.Open();

            return true;
        }

        public void Close()
        {
            lock(mClientChannels)
            {
                mClientChannels.Clear();
            }

            // A configured value of -1 means wait without limit; any other value is read as
            // milliseconds, so 5000 becomes a five-second close timeout.
            TimeSpan closeTimeoutCal = mConfigurationService.ServerCloseTimeout == -1 ? TimeSpan.MaxValue : TimeSpan.FromMilliseconds(mConfigurationService.ServerCloseTimeout);

            mServiceHost?.Close(closeTimeoutCal);
            mServiceHost = null;
        }

        public string Send(string clientId, string messageData)
        {
            if(string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }

            if(string.IsNullOrWhiteSpace(messageData))
            {
                throw new ArgumentNullException(nameof(messageData));
            }

            lock(mClientChannels)
            {
                // The client call runs while the lock is held, so a slow client holds up
                // registration, disconnects and other sends until it returns.
                if(mClientChannels.TryGetValue(clientId, out ICrossProcessChannel channel))
                {
                    return channel.OnReceive(messageData);
                }
            }

            // Reached only when no channel is registered for the id.
            throw new TorrovioRemotingException("Client channel not found. ClientId: " + clientId);
        }

        public void OnClientConnect(string clientId, string data)
        {
        }

        public void OnClientDisconnect(string clientId)
        {
            if(string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }

            lock(mClientChannels)
            {
                // An unknown id is only logged, not thrown, so a repeated disconnect for the same
                // client leaves the map unchanged.
                if(!mClientChannels.Remove(clientId))
                {
                    mLogger.LogWarning<CrossProcessServerChannel>(RemotingLoggerConstants.Remoting, "Received Disconnect for unconnected clientId: " + clientId);
                }
            }
        }

        public string OnReceive(string messageData)
        {
            // Before Open, or after Close has cleared the host, the caller gets a serialized error
            // result instead of an exception.
            if(mServiceHost == null)
            {
                var returnInfo = mReturnInfoFactory.CreateErrorReturnInfo("Server channel not open.");
                return mSerializerService.Serialize(returnInfo);
            }

            // Incoming data is decompressed before the distributor sees it, and the reply is
            // compressed at the fastest level, so the sending side must use the same compression
            // scheme.
            string decompressedMessageData = mRemotingCompressionService.Decompress(messageData);

            string decompressedReturnData = mDistributor.Receive(decompressedMessageData, out LogObject logObject);
            return mRemotingCompressionService.Compress(decompressedReturnData, CompressionLevel.Fastest);
        }


        public int ClientCount
        {
            get
            {
                lock(mClientChannels)
                {
                    return mClientChannels.Count;
                }
            }
        }

        public void RegisterClient(string clientId)
        {
            if(string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }

            // Registration needs an open host; the blank-id check comes first, so a blank id fails
            // with ArgumentNullException even when the channel is closed.
            if(mServiceHost == null)
            {
                throw new TorrovioRemotingException("Cannot register client Id: '" + clientId + "'.  Channel is not open.");
            }

            lock(mClientChannels)
            {
                if(mClientChannels.ContainsKey(clientId))
                {
                    throw new TorrovioRemotingException("Client with Id: '" + clientId + "' already registered.");
                }

                // The client channel is created and added inside the same lock as the duplicate
                // check, so two registrations of one id cannot both succeed.
                ICrossProcessChannel channel = mServiceHostFactory.CreateChannelToClient(clientId);
                mClientChannels.Add(clientId, channel);
            }
        }
    }
}
