using System.Collections.Generic;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// An object based event service. Used for subscribing and unsubscribing to events.
    /// </summary>
    /// <typeparam name="T">The type of object to be broadcasted when an event occurs.</typeparam>
    public interface ISubscriberService<T>
    {
        /// <summary>Gets the subscribers.</summary>
        /// <value>The subscribers.</value>
        IEnumerable<T> Subscribers { get; }

        /// <summary>Gets the number of subscribers.</summary>
        /// <value>The count.</value>
        int SubscriberCount { get; }

        /// <summary>Subscribes to the events.</summary>
        /// <param name="events">The events.</param>
        void SubscribeEvents(T events);

        /// <summary>Subscribes to the events.</summary>
        /// <param name="events">The events.</param>
        /// <param name="priority">The priority.</param>
        void SubscribeEvents(T events, int priority);

        /// <summary>Unsubscribes the events.</summary>
        /// <param name="events">The events.</param>
        void UnsubscribeEvents(T events);
    }
}
