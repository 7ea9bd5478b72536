/*
 * Code-first gRPC contract served in the server process for clients. Ping tests the connection,
 * Send carries a compressed message and GetClientCount returns the registered client count.
 */
using System.ServiceModel;

using ProtoBuf.Grpc;

using Torrovio.Shared.Remoting.Channels.DomainSockets.DataContracts;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	[ServiceContract]
	public interface IGrpcRemotingServer
	{
		[OperationContract]
		void Ping();

		[OperationContract]
		SendReply Send(SendRequest request, CallContext context = default);

		[OperationContract]
		GetClientCountReply GetClientCount(CallContext context = default);
	}
}
