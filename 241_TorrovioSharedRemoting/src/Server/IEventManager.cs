/*
 * Tracks event subscriptions keyed by object id, proxy id, client id and event name, can drop all
 * of one client's subscriptions at once, and receives fired events along with their sender and
 * arguments.
 */
using System;

namespace Torrovio.Shared.Remoting.Server
{
    public interface IEventManager
    {
        int                     SinkCount { get; }
        void                    Subscribe(string objectId, string proxyId, string clientId, string eventName);
        void                    Unsubscribe(string objectId, string proxyId, string clientId, string eventName);
        void                    UnsubscribeClient(string clientId);
        void                    OnEventFired(string objectId, string proxyId, string clientId, string eventName, object sender, EventArgs eventArgs);
    }
}
