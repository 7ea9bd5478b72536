/*
 * gRPC service hosted in the server process for clients to call. Send decompresses the message,
 * passes it to the distributor and returns its reply compressed. GetClientCount reports how many
 * clients the shared server channel holds. Ping has no body and serves as the connectivity check
 * in DomainSocketClientChannel.Connect.
 */
using System;
using System.IO.Compression;

using Torrovio.Shared.Remoting.Channels.DomainSockets.DataContracts;
using Torrovio.Shared.Remoting.Models;
using Torrovio.Shared.Remoting.Server;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	public class GrpcRemotingServer : IGrpcRemotingServer
	{
		private readonly IDomainSocketServerChannel mServerChannel;
		private readonly IDistributor mDistributor;
		private readonly IRemotingCompressionService mCompressionService;

		public GrpcRemotingServer(IServerChannel serverChannel, IDistributor distributor, IRemotingCompressionService compressionService)
		{
			// The cast requires the registered IServerChannel to be DomainSocketServerChannel, as
			// the registration service sets up. Any other implementation throws
			// InvalidCastException here.
			mServerChannel = (IDomainSocketServerChannel)serverChannel;
			mDistributor = distributor;
			mCompressionService = compressionService;
		}

		public void Ping()
		{
		}

		public SendReply Send(SendRequest request, ProtoBuf.Grpc.CallContext context = default)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}

			var messageData = mCompressionService.Decompress(request.MessageData);

			// The distributor's out value is discarded; only the reply string goes back to the
			// client.
			var reply = mDistributor.Receive(messageData, out var _);

			reply = mCompressionService.Compress(reply, CompressionLevel.Fastest);

			return new SendReply
			{
				Result = reply
			};
		}

		public GetClientCountReply GetClientCount(ProtoBuf.Grpc.CallContext context = default)
		{
			var count = mServerChannel.GetClientCount();
			return new GetClientCountReply { Count = count };
		}
	}
}
