/*
 * Wraps a started web host and its socket path in an IGrpcServer.
 */
using Microsoft.AspNetCore.Builder;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	public interface IGrpcServerFactory
	{
		IGrpcServer Create(WebApplication server, string socketPath);
	}
}
