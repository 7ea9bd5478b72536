/*
 * Central broadcast point for scoped events. Callers report an owner id and event name, and every
 * EventFired subscriber receives them together with the original args.
 */
using RaltaRix;
using RaltaRix.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Core.ScopedMembers.Services;

[RaltaRix.Service(typeof(IScopedEventService), ServiceType.Singleton, SupportedContainers.Contained | SupportedContainers.Runtime | SupportedContainers.Studio)]
public class ScopedEventService : IScopedEventService
{
    public event EventHandler<ScopedEventArgs>? EventFired;

    public void OnEventFired(string ownerId, string eventName, EventArgs eventArgs)
    {
        if (string.IsNullOrEmpty(ownerId))
        {
            throw new ArgumentNullException(nameof(ownerId));
        }

        if (string.IsNullOrEmpty(eventName))
        {
            throw new ArgumentNullException(nameof(eventName));
        }

        // A null or empty owner or event name throws before this point; with no subscribers the
        // call does nothing.
        EventFired?.Invoke(this, new ScopedEventArgs(ownerId, eventName, eventArgs));
    }
}
