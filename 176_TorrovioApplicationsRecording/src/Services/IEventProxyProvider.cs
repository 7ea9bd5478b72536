using RaltaRix.Adapters;
using RaltaRix.Adapters.Events;

namespace Torrovio.Applications.Recording.Services;

/// <summary>
/// Provides registration and notification of events on targets.
/// </summary>
public interface IEventProxyProvider
{
   /// <summary>
   /// Subscribe for events on the specified target instance.
   /// </summary>
   /// <param name="target">The target to subscribe to events for.</param>
   /// <param name="eventName">The unique name of the event.</param>
   /// <param name="eventHandler">The event handler to call when the event is raised.</param>
   void SubscribeToEvent(ITarget target, string eventName, IAdapterEventHandler eventHandler);

   /// <summary>
   /// Unsubscribes from the specified events for the given target.
   /// </summary>
   /// <param name="target">The target to unsubscribe for events.</param>
   /// <param name="eventName">The events to unsubscribe from.</param>
   void UnsubscribeFromEvent(ITarget target, string eventName);
}
