/*
 * Server side of the domain socket channel. Open hosts GrpcRemotingServer on a socket named
 * serverName. OnClientConnect opens a channel back to each client's own socket, keyed by clientId.
 * Send pushes a compressed message to one client and returns its decompressed reply. Close stops
 * the server and disposes every client channel. The client table is read by the hosted gRPC
 * service through GetClientCount, so every access to it is made under a lock on the dictionary.
 * Open must run before Send or OnClientConnect, which throw otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;

using Torrovio.Shared.Remoting.Channels.DomainSockets.DataContracts;
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Exceptions;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	[ChannelRegistration(typeof(DomainSocketChannelRegistrationService))]
	public class DomainSocketServerChannel : IServerChannel, IDomainSocketServerChannel
	{
		/// <summary>
		/// Pairs a client's channel, which owns the connection, with the service proxy created from
		/// it. Only Channel is ever disposed.
		/// </summary>
		private class ClientInfo
		{
			public IGrpcChannel Channel { get; set; }

			public IGrpcRemotingClient Client { get; set; }
		}
		
		private IGrpcServer mServer;
		private readonly IDomainSocketServerFactory mServerFactory;
		private readonly IDomainSocketConnectionFactory mSocketConnectionFactory;
		private readonly IRemotingCompressionService mCompressionService;
		private readonly ILogger mLogger;
		/// <summary>
		/// Maps clientId to the connection used to call back into that client. The dictionary also
		/// serves as the lock object for every access.
		/// </summary>
		private readonly Dictionary<string, ClientInfo> mClientChannels = new Dictionary<string, ClientInfo>();

		public DomainSocketServerChannel(IDomainSocketServerFactory serviceFactory, IDomainSocketConnectionFactory socketConnectionFactory, IRemotingCompressionService compressionService, ILogger logger)
		{
			mServerFactory = serviceFactory;
			mSocketConnectionFactory = socketConnectionFactory;
			mCompressionService = compressionService;
			mLogger = logger;
		}

		public bool Open(string serverName)
		{
			if (string.IsNullOrEmpty(serverName))
			{
				throw new ArgumentNullException(nameof(serverName));
			}

			// One server per instance: a second Open throws instead of replacing the running
			// server.
			if (mServer != null)
			{
				throw new TorrovioRemotingException($"Server: '{serverName}' already open.");
			}

			// The factory hosts GrpcRemotingServer, whose constructor receives this same singleton
			// through the container.
			mServer = mServerFactory.Create<GrpcRemotingServer>(serverName);

			return true;
		}

		public void Close()
		{
			if (mServer == null)
			{
				return;
			}

			// mServer is cleared before the clients are dropped, so later ValidateOpen calls fail.
			mServer.Close();
			mServer = null;

			lock (mClientChannels)
			{
				// Each channel is disposed through IDisposable. The proxies built from the
				// channels have no separate cleanup.
				foreach (var client in mClientChannels.Values)
				{
					(client.Channel as IDisposable)?.Dispose();
				}
				mClientChannels.Clear();
			}
		}

		public string Send(string clientId, string messageData)
		{
			if (string.IsNullOrWhiteSpace(clientId))
			{
				throw new ArgumentNullException(nameof(clientId));
			}

			if (string.IsNullOrWhiteSpace(messageData))
			{
				throw new ArgumentNullException(nameof(messageData));
			}

			// Throws if Open has not run or Close has cleared the server.
			ValidateOpen(clientId);

			lock (mClientChannels)
			{
				// The remote call runs while holding the lock, so sends to other clients,
				// connects, disconnects and count queries wait until it returns.
				if (mClientChannels.TryGetValue(clientId, out var client))
				{
					var request = new SendRequest
					{
						MessageData = mCompressionService.Compress(messageData, CompressionLevel.Fastest)
					};
					var reply = client.Client.Send(request);
					return mCompressionService.Decompress(reply.Result);
				}
			}

			// Reached only when clientId has no entry in the table.
			throw new TorrovioRemotingException("Client channel not found. ClientId: " + clientId);
		}

		public void OnClientConnect(string clientId, string data)
		{
			if (string.IsNullOrWhiteSpace(clientId))
			{
				throw new ArgumentNullException(nameof(clientId));
			}

			ValidateOpen(clientId);

			lock (mClientChannels)
			{
				// A duplicate id throws and keeps the existing entry and its channel.
				if (mClientChannels.ContainsKey(clientId))
				{
					throw new TorrovioRemotingException($"Client with Id: '{clientId}' already registered.");
				}

				// The channel targets the temp directory socket named by clientId, the name under
				// which DomainSocketClientChannel starts its callback server. The connection is
				// opened only when the handler's callback first runs.
				var client = new ClientInfo
				{
					Channel = mSocketConnectionFactory.CreateChannel(clientId)
				};
				client.Client = client.Channel.CreateGrpcService<IGrpcRemotingClient>();
				
				mClientChannels.Add(clientId, client);
			}
		}

		public void OnClientDisconnect(string clientId)
		{
			if (string.IsNullOrWhiteSpace(clientId))
			{
				throw new ArgumentNullException(nameof(clientId));
			}

			lock (mClientChannels)
			{
				// An unknown id only logs a warning. OnClientDisconnect does not call
				// ValidateOpen, so a call after Close, when the table is empty, ends here too.
				if (!mClientChannels.Remove(clientId, out var client))
				{
					mLogger.LogWarning<DomainSocketServerChannel>(RemotingLoggerConstants.Remoting, $"Received Disconnect for unconnected clientId: {clientId}");
				}
				else
				{
					(client.Channel as IDisposable)?.Dispose();
				}
			}
		}

		public int GetClientCount()
		{
			lock (mClientChannels)
			{
				return mClientChannels.Count;
			}
		}

		/// <summary>
		/// Shared by Send and OnClientConnect. The message passes clientId through whichever of the
		/// two called it.
		/// </summary>
		private void ValidateOpen(string clientId)
		{
			if (mServer == null)
			{
				throw new TorrovioRemotingException($"Cannot register client Id: '{clientId}'.  Channel is not open.");
			}
		}
	}
}
