/*
 * Creates a remoting server, optionally with a redirection service.
 */
using Torrovio.Shared.Remoting.Server;

namespace Torrovio.Citrix.Services
{
    public interface IContextServerFactory
    {
        IRemotingServer CreateServer(string serverName, bool addRedirectionService);
    }
}
