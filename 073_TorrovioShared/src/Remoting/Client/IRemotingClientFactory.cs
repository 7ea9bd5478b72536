/*
 * Builds a remoting client whose channel type is fixed by the type argument, given a DI container.
 */
using Torrovio.Shared.Remoting.Channels;

namespace Torrovio.Shared.Remoting.Client
{
    public interface IRemotingClientFactory
    {
        IRemotingClient CreateClient<TChannel>(IDIContainer container)
            where TChannel : IClientChannel;
    }
}
