namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// Represents a service that inherits to subscribe/unsubscribe.
/// </summary>
/// <typeparam name="T">
/// Takes a strongly-typed object as an argument.
/// </typeparam>
public interface ISubscriberService<T>
{
    /// <summary>
    /// Gets the number of event's subscribers.
    /// </summary>
    /// <value>
    /// The number of unique event-subscribers.
    /// </value>
    int SubscriberCount { get; }

    /// <summary>
    /// Gets an enumerable of all the subscribers.
    /// </summary>
    /// <value>
    /// The subscribers.
    /// </value>
    IEnumerable<T> Subscribers { get; }

    /// <summary>
    /// Adds the event's subscribe.
    /// </summary>
    /// <param name="events">The event.</param>
    void SubscribeEvents(T events);

    /// <summary>
    /// Removes the event's subscribe.
    /// </summary>
    /// <param name="events">The event.</param>
    void UnsubscribeEvents(T events);
}
