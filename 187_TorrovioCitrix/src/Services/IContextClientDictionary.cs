/*
 * Returns the remoting client for a given server name.
 */
using Torrovio.Shared.Remoting.Client;

namespace Torrovio.Citrix.Services
{
    public interface IContextClientDictionary
    {
        IRemotingClient GetClient(string serverName);
    }
}
