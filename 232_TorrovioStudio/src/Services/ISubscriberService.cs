using System.Collections.Generic;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Subscriber service
    /// </summary>
    public interface ISubscriberService<T>
    {
        /// <summary>
        /// Subscriber count
        /// </summary>
        int SubscriberCount { get; }

        /// <summary>
        /// Gets subscribers
        /// </summary>
        IEnumerable<T> Subscribers { get; }

        /// <summary>
        /// Subscribes events
        /// </summary>
        /// <param name="events"></param>
        void SubscribeEvents(T events);

        /// <summary>
        /// Subscribes events
        /// </summary>
        /// <param name="events"></param>
        /// <param name="priority"></param>
        void SubscribeEvents(T events, int priority);

        /// <summary>
        /// Unsubscribes events
        /// </summary>
        /// <param name="events"></param>
        void UnsubscribeEvents(T events);
    }
}
