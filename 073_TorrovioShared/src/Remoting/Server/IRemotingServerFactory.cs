/*
 * Builds a remoting server with the given name, its channel type fixed by the type argument, given
 * a DI container.
 */
using Torrovio.Shared.Remoting.Channels;

namespace Torrovio.Shared.Remoting.Server
{
    public interface IRemotingServerFactory
    {
        IRemotingServer CreateServer<TChannel>(string serverName, IDIContainer container)
            where TChannel : IServerChannel;
    }
}
