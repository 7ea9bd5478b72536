/*
 * Holds this process's remoting server so listeners can be attached to its channel later.
 * StoreServer must run before SubscribeToServer or UnsubscribeFromServer, because both read
 * mServer.Channel. Listeners are subscribed or unsubscribed only when the channel is an
 * ICitrixServerChannel.
 */
using System;
using Torrovio.Citrix.Channel;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Citrix;
using Torrovio.Shared;
using Torrovio.Shared.Remoting.Server;

namespace Torrovio.Citrix.Services
{
    [Service(typeof(IServerReferenceService), ServiceType.Singleton, SupportedContainers.Design | SupportedContainers.Runtime)]
    public class ServerReferenceService : IServerReferenceService
    {
        /// <summary>
        /// Null until StoreServer assigns it; StoreServer rejects null, so once set it stays
        /// non-null.
        /// </summary>
        IRemotingServer mServer;
        private readonly ISyncEventFactory mSyncEventFactory;

        public ServerReferenceService(ISyncEventFactory syncEventFactory)
        {
            mSyncEventFactory = syncEventFactory;
        }

        public void StoreServer(IRemotingServer server)
        {
            mServer = server ?? throw new ArgumentNullException(nameof(server));
        }

        public void SubscribeToServer(ICitrixListener listener)
        {
            if (listener is null)
            {
                throw new ArgumentNullException(nameof(listener));
            }

            if (mServer.Channel is ICitrixServerChannel serverChannel)
            {
                serverChannel.SubscribeListener(listener);
            }

            // Client listeners get CitrixRuntimeReady set whether or not the channel accepted the
            // subscription. Anything waiting on that event is therefore released once subscription
            // has been attempted.
            if (listener is IClientListener clientListener)
            {
                clientListener.CitrixRuntimeReady.Set();
            }
        }

        public void UnsubscribeFromServer(ICitrixListener listener)
        {
            if (listener is null)
            {
                throw new ArgumentNullException(nameof(listener));
            }

            if (mServer.Channel is ICitrixServerChannel channel)
            {
                channel.UnsubscribeListener(listener);
            }
        }
    }
}
