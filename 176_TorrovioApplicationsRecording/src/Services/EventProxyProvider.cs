using RaltaRix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Events;

namespace Torrovio.Applications.Recording.Services
{
    /// <summary>
    /// Component used to manage event proxies for ApplicationEventService based objects
    /// </summary>
    [RaltaRix.Service(typeof(IEventProxyProvider), RaltaRix.ServiceType.Provided, RaltaRix.SupportedContainers.Other)]
    public class EventProxyProvider : IEventProxyProvider
    {
        /// <summary>
        /// Subscribes an event handler to the specified target event
        /// </summary>
        /// <param name="target">The target to be monitored</param>
        /// <param name="eventName">The name of the event to monitor</param>
        /// <param name="eventHandler">An instance of IAdapterEventHandler to be notified when an event occurs</param>
        public void SubscribeToEvent(ITarget target, string eventName, IAdapterEventHandler eventHandler)
        {

            var objectType = target.GetType();
            var eventInfo = objectType.GetEvent(eventName);

            if (eventInfo == null)
            {
                throw new ApplicationException($"{nameof(RecorderEventSubscriber)} was unable to find event '{eventName}' for type '{objectType}'");
            }

            if (!mEventProxyCache.TryGetValue((eventInfo, eventHandler), out var eventProxy))
            {
                eventProxy = new EventServiceEventProxy(eventHandler, eventInfo, eventInfo.Name);

                mEventProxyCache.Add((eventInfo, eventHandler), eventProxy);
            }

            eventProxy.SubscribeToEvent(target);
        }

        /// <summary>
        /// Unsubscribes from the specified target event
        /// </summary>
        /// <param name="target">The target being monitored</param>
        /// <param name="eventName">The name of the event to stop monitoring</param>
        public void UnsubscribeFromEvent(ITarget target, string eventName)
        {
            var objectType = target.GetType();
            var eventInfo = objectType.GetEvent(eventName);
            if (eventInfo == null)
            {
                return;
            }

            foreach (var cached in mEventProxyCache.Where(entry => entry.Key.EventInfo == eventInfo).ToList())
            {
                mEventProxyCache.Remove(cached.Key);
                cached.Value.UnsubscribeFromEvent(target);
            }
        }

        /// <summary>
        /// Dictionary used for quick lookup of proxies when subscribing/unsubscribing, one per event and handler
        /// </summary>
        private readonly Dictionary<(EventInfo EventInfo, IAdapterEventHandler EventHandler), EventServiceEventProxy> mEventProxyCache = [];
    }
}
