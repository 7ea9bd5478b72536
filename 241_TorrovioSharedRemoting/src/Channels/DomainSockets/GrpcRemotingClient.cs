/*
 * gRPC service hosted in the client process for the server to call. Send decompresses the incoming
 * message, hands it to the event receiver and returns the receiver's answer compressed. Ping has
 * no body, so a call that returns shows that the socket answers.
 */
using System;
using System.IO.Compression;

using Torrovio.Shared.Remoting.Channels.DomainSockets.DataContracts;
using Torrovio.Shared.Remoting.Client;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	public class GrpcRemotingClient : IGrpcRemotingClient
	{
		private readonly IRemotingCompressionService mCompressionService;
		private readonly IEventReceiver mEventReceiver;

		public GrpcRemotingClient(IRemotingCompressionService compressionService, IEventReceiver eventReceiver)
		{
			mCompressionService = compressionService;
			mEventReceiver = eventReceiver;
		}

		public void Ping()
		{
		}

		/// <summary>
		/// This mirrors DomainSocketServerChannel.Send, which compresses before calling and
		/// decompresses Result. The reply is compressed with Fastest.
		/// </summary>
		public SendReply Send(SendRequest request, ProtoBuf.Grpc.CallContext context = default)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}

			var data = mCompressionService.Decompress(request.MessageData);

			var response = mEventReceiver.Receive(data);

			var reply = mCompressionService.Compress(response, CompressionLevel.Fastest);

			return new SendReply
			{
				Result = reply
			};
		}
	}
}
