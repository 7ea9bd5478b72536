/*
 * Wraps another event's arguments with the scope owner's identifier and the event name, so a
 * single handler can receive events from many sources and tell them apart. All three values are
 * required.
 */
using System;

namespace Torrovio.RaltaRix.Services
{
    /// <summary>
    /// Represents an event that occurred in a scoped event source.
    /// </summary>
    public class ScopedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the identifier of the scope owner.
        /// </summary>
        public string OwnerId { get; }
        /// <summary>
        /// Gets the name of the event.
        /// </summary>
        public string EventName { get; }
        /// <summary>
        /// Gets the event arguments.
        /// </summary>
        public EventArgs EventArgs { get; }
        /// <summary>
        /// Instantiates a new <see cref="ScopedEventArgs"/> instance with the specified information.
        /// </summary>
        /// <param name="ownerId">The owner identifier to which the event belongs.</param>
        /// <param name="eventName">The event name.</param>
        /// <param name="eventArgs">The event associated event arguments.</param>
        public ScopedEventArgs(string ownerId, string eventName, EventArgs eventArgs)
        {
            // Empty strings are refused like null, both with ArgumentNullException. The owner is
            // checked before the event name, so when both are invalid the owner is the one
            // reported.
            if (string.IsNullOrEmpty(ownerId))
                throw new ArgumentNullException(nameof(ownerId));
            if (string.IsNullOrEmpty(eventName))
                throw new ArgumentNullException(nameof(eventName));
            OwnerId = ownerId;
            EventName = eventName;
            // The wrapped arguments must not be null, though EventArgs.Empty is accepted.
            EventArgs = eventArgs ?? throw new ArgumentNullException(nameof(eventArgs));
        }
    }
}
