/*
 * Supplies a gRPC server with its host and socket path after construction.
 */
using Microsoft.AspNetCore.Builder;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	public interface IGrpcServerInitialize
	{
		void Initialize(WebApplication server, string socketPath);
	}
}
