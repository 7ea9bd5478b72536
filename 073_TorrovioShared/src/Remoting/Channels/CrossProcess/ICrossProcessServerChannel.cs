/*
 * Combines the server channel and receive contracts, and adds a client count and client
 * registration.
 */
namespace Torrovio.Shared.Remoting.Channels.CrossProcess
{
    public interface ICrossProcessServerChannel : Torrovio.Shared.Remoting.Channels.IServerChannel, ICrossProcessChannel
    {
        int ClientCount { get; }

        void RegisterClient(string clientId);
    }
}
