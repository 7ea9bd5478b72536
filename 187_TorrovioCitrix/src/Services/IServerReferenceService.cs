/*
 * Stores a remoting server and lets Citrix listeners subscribe to it or unsubscribe from it.
 */
using RaltaRix.Design;
using Torrovio.RaltaRix.Citrix;
using Torrovio.Shared.Remoting.Channels;
using Torrovio.Shared.Remoting.Server;

namespace Torrovio.Citrix.Services
{
    public interface IServerReferenceService
    {
        void StoreServer(IRemotingServer server);

        void SubscribeToServer(ICitrixListener listener);

        void UnsubscribeFromServer(ICitrixListener listener);
    }
}
