/*
 * Keeps a list of subscribers without duplicates; subscribing and unsubscribing take a lock, and
 * Subscribers hands out a copy, so callers can iterate while the list changes. It is registered as
 * the singleton for IUtilityEvents subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Services;

namespace Torrovio.Robot.Diagnostics.Services
{
    [Registration(RegistrationType.Singleton, typeof(ISubscriberService<IUtilityEvents>))]
    public class SubscriberService<T> : ISubscriberService<T>
    {
        private readonly object mLock = new object();
        private readonly List<T> mSubscribers = new List<T>();

        public int SubscriberCount => mSubscribers.Count;

        public IEnumerable<T> Subscribers
        {
            get
            {
                // ToArray copies the list, so a subscriber that unsubscribes during a broadcast
                // does not disturb the loop over the copy.
                return this.mSubscribers.ToArray();
            }
        }

        public void SubscribeEvents(T events)
        {
            if (events == null)
            {
                throw new ArgumentNullException(nameof(events));
            }

            lock (mLock)
            {
                // Duplicates, judged by Equals, are ignored, so subscribing twice still gives one
                // notification per broadcast.
                if (!mSubscribers.Contains(events))
                {
                    mSubscribers.Add(events);
                }
            }
        }

        public void UnsubscribeEvents(T events)
        {
            if (events == null)
            {
                throw new ArgumentNullException(nameof(events));
            }

            lock (mLock)
            {
                if (this.mSubscribers.Contains(events))
                {
                    mSubscribers.Remove(events);
                }
            }
        }
    }
}
