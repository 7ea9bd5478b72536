/*
 * Publishes event data one item at a time or as an array, and stores a server-to-client time
 * difference as a TimeSpan.
 */
using System;

using RaltaRix.Server.Events;

namespace RaltaRix.Server
{
    public interface IEventPublisherService
    {
        bool PublishEvent(EventDataArgs args);
        bool PublishEvents(EventDataArgs[] args);
        void SetServerTimeDifference(TimeSpan serverToClientTimeDifference);
    }
}
