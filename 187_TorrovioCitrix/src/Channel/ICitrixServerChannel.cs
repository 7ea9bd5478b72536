/*
 * Extends a server channel so that Citrix listeners can be attached to it and detached from it.
 */
using Torrovio.RaltaRix.Citrix;
using Torrovio.Shared.Remoting.Channels;

namespace Torrovio.Citrix.Channel
{
    public interface ICitrixServerChannel : IServerChannel
    {
        void SubscribeListener(ICitrixListener listener);

        void UnsubscribeListener(ICitrixListener listener);
    }
}
