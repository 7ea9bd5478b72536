/*
 * Removes the domain socket file at a given path.
 */
namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	public interface IDomainSocketCleanupService
	{
		void CloseSocket(string socketPath);
	}
}
