/*
 * Handle to a running gRPC host, which Close stops.
 */
namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	public interface IGrpcServer
	{
		void Close();
	}
}
