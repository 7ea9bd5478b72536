/*
 * Client side of the domain socket channel. Connect starts a local gRPC server on a socket named
 * by clientId, opens a gRPC channel to the server's socket and pings it. Send compresses the
 * message, calls the server's Send and decompresses the reply. Disconnect disposes the channel and
 * closes the local server. Send throws until a Connect has succeeded.
 */
using System;
using System.IO.Compression;

using Grpc.Core;

using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Exceptions;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	[ChannelRegistration(typeof(DomainSocketChannelRegistrationService))]
	public class DomainSocketClientChannel : IClientChannel
	{
		private readonly IDomainSocketConnectionFactory mSocketConnectionFactory;
		private readonly IDomainSocketServerFactory mServerFactory;
		private readonly IRemotingCompressionService mCompressionService;
		private readonly ILogger mLogger;

		private IGrpcChannel mChannel;
		private IGrpcRemotingServer mRemotingServer;
		private IGrpcServer mClientServer;

		public DomainSocketClientChannel(
			IDomainSocketConnectionFactory socketConnectionFactory,
			IDomainSocketServerFactory serverFactory,
			IRemotingCompressionService compressionService,
			ILogger logger)
		{
			mSocketConnectionFactory = socketConnectionFactory;
			mServerFactory = serverFactory;
			mCompressionService = compressionService;
			mLogger = logger;
		}

		/// <summary>
		/// The channel counts as connected while a server proxy exists. Disconnect and a failed
		/// Connect clear it.
		/// </summary>
		public bool IsConnected => mRemotingServer != null;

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

			// A repeated Connect while connected returns true without comparing serverName or
			// clientId to the first call.
			if (mRemotingServer != null)
			{
				return true;
			}

			// The callback server is started first, listening on a socket named after clientId.
			mClientServer = mServerFactory.Create<GrpcRemotingClient>(clientId);

			mChannel = mSocketConnectionFactory.CreateChannel(serverName);
			mRemotingServer = mChannel.CreateGrpcService<IGrpcRemotingServer>();

			// The ping is where the connection is first exercised. An RpcException is logged,
			// everything created so far is torn down through Disconnect, and false is returned.
			try
			{
				mRemotingServer.Ping();
			}
			catch (RpcException ex)
			{
				mLogger.LogError<DomainSocketClientChannel>(RemotingLoggerConstants.Remoting, ex, $"Failed connecting to server: '{serverName}'");
				Disconnect();
				return false;
			}

			return true;
		}

		public void Disconnect()
		{
			if (mChannel != null)
			{
				mChannel.Dispose();
				mChannel = null;
			}

			if (mClientServer != null)
			{
				mClientServer.Close();
				mClientServer = null;
			}

			mRemotingServer = null;
		}

		public string Send(string messageData, string logMessage = null)
		{
			if (string.IsNullOrWhiteSpace(messageData))
			{
				throw new ArgumentNullException(nameof(messageData));
			}

			if (mRemotingServer == null)
			{
				throw new TorrovioRemotingException("Not connected to server.");
			}

			// The payload is compressed with Fastest here and decompressed by
			// GrpcRemotingServer.Send. Its compressed reply is decompressed below.
			var request = mCompressionService.Compress(messageData, CompressionLevel.Fastest);
			var reply = mRemotingServer.Send(new DataContracts.SendRequest
			{
				MessageData = request
			});

			return mCompressionService.Decompress(reply.Result);
		}
	}
}
