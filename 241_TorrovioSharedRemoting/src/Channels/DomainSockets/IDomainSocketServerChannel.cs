/*
 * Exposes the number of registered clients to the hosted gRPC server service.
 */
namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	public interface IDomainSocketServerChannel
	{
		int GetClientCount();
	}
}
