/*
 * Starts a gRPC service of type T on a named domain socket.
 */
namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	public interface IDomainSocketServerFactory
	{
		IGrpcServer Create<T>(string serverName);
	}
}
