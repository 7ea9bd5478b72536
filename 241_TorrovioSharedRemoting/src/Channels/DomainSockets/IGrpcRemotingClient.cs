/*
 * Code-first gRPC contract served in the client process for the server to call. Ping tests
 * reachability and Send carries a compressed message.
 */
using ProtoBuf.Grpc;

using Torrovio.Shared.Remoting.Channels.DomainSockets.DataContracts;
using System.ServiceModel;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	[ServiceContract]
	public interface IGrpcRemotingClient
	{
		[OperationContract]
		void Ping();

		[OperationContract]
		SendReply Send(SendRequest request, CallContext context = default);
	}
}
