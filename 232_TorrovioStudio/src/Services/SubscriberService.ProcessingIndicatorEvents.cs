/*
 * Generic registry of subscribers for one event interface, with a separate singleton registered
 * for each of the listed interfaces. Each subscriber is held with a priority. A plain subscribe
 * appends the subscriber with priority -1, while a prioritized subscribe sets the priority and
 * re-sorts the list from highest to lowest. Subscribers returns a snapshot array for callers to
 * iterate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;

namespace Torrovio.Studio.Services
{
    [Registration(RegistrationType.Singleton, typeof(ISubscriberService<IStartupEvents>))]
    [Registration(RegistrationType.Singleton, typeof(ISubscriberService<IDebuggerEvents>))]
    [Registration(RegistrationType.Singleton, typeof(ISubscriberService<IDesignerEvents>))]
    [Registration(RegistrationType.Singleton, typeof(ISubscriberService<IWorkspaceEvents>))]
    [Registration(RegistrationType.Singleton, typeof(ISubscriberService<IWorkspaceSelectionEvents>))]
    [Registration(RegistrationType.Singleton, typeof(ISubscriberService<IProcessingIndicatorEvents>))]
    public class SubscriberService<T> : ISubscriberService<T>, IComparer<SubscriberService<T>.SubscriberInfo> where T : class
    {
        public int SubscriberCount => mSubscribers.Count;

        public IEnumerable<T> Subscribers => mSubscribers.Select(s => s.Subscriber).ToArray();

        private readonly object mLock = new object();
        private readonly List<SubscriberInfo> mSubscribers = new List<SubscriberInfo>();

        [DebuggerDisplay("{Subscriber}")]
        public class SubscriberInfo
        {
            public T Subscriber { get; set; }
            /// <summary>
            /// The default of -1 places entries with an explicit positive priority, such as 10,
            /// ahead of plain subscriptions.
            /// </summary>
            public int Priority { get; set; } = -1;
        }

        public void SubscribeEvents(T events)
        {
            if (events == null)
            {
                throw new ArgumentNullException("events");
            }
            lock (mLock)
            {
                // Because T is constrained to class, == compares references; subscribing the same
                // instance again changes nothing.
                SubscriberInfo existing = mSubscribers.FirstOrDefault(s => s.Subscriber == events);
                if (existing == null)
                {
                    SubscriberInfo item = new SubscriberInfo
                    {
                        Subscriber = events
                    };
                    // New plain subscribers are appended without sorting, so they land after
                    // existing entries until the next prioritized subscribe re-sorts the list.
                    mSubscribers.Add(item);
                }
            }
        }

        public void SubscribeEvents(T events, int priority)
        {
            lock (mLock)
            {
                // The nested lock in SubscribeEvents is safe because C# locks are re-entrant on
                // the same thread.
                SubscribeEvents(events);
                // First cannot fail here, since the instance was just ensured to be present; an
                // existing subscriber only has its priority updated.
                SubscriberInfo existing = mSubscribers.First(s => s.Subscriber == events);
                existing.Priority = priority;
                // List.Sort is not stable, so subscribers with equal priority may change their
                // relative order after a sort.
                mSubscribers.Sort(this);
            }
        }

        public void UnsubscribeEvents(T events)
        {
            if (events == null)
            {
                throw new ArgumentNullException("events");
            }
            lock (mLock)
            {
                SubscriberInfo existing = mSubscribers.FirstOrDefault(s => s.Subscriber == events);
                if (existing != null)
                {
                    // Unsubscribing an instance that was never subscribed is ignored.
                    mSubscribers.Remove(existing);
                }
            }
        }

        public int Compare(SubscriberInfo x, SubscriberInfo y)
        {
            // Comparing y to x sorts in descending order: with priorities 10 and -1, the
            // subscriber with 10 comes first.
            return y.Priority.CompareTo(x.Priority);
        }
    }
}
