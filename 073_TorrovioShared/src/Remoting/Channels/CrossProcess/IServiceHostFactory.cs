/*
 * Declares how to build service hosts and channels for both ends of a cross-process link,
 * addressed by server name toward servers and client ID toward clients.
 */
namespace Torrovio.Shared.Remoting.Channels.CrossProcess
{
    public interface IServiceHostFactory
    {
        IServiceHost CreateServerServiceHost(string serverName, ICrossProcessServerChannel serverChannel);
        IServiceHost CreateClientServiceHost(string clientId, ICrossProcessChannel clientChannel);
        ICrossProcessPipe CreateChannelToServer(string serverName);
        ICrossProcessChannel CreateChannelToClient(string clientId);
    }
}
