using Torrovio.Core.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Torrovio.Studio.Services
{
	/// <summary>
	/// One generic implementation is registered per event interface, each as its own singleton.
	/// </summary>
	[Registration(RegistrationType.Singleton, typeof(ISubscriberService<IStartupEvents>))]
	[Registration(RegistrationType.Singleton, typeof(ISubscriberService<Workspace.IWorkspaceSelectionEvents>))]
	[Registration(RegistrationType.Singleton, typeof(ISubscriberService<IDesignerEvents>))]
	[Registration(RegistrationType.Singleton, typeof(ISubscriberService<Workspace.IWorkspaceEvents>))]
	[Registration(RegistrationType.Singleton, typeof(ISubscriberService<IDebuggerEvents>))]
	public class SubscriberService<T> : ISubscriberService<T>, IComparer<SubscriberService<T>.SubscriberInfo> where T : class
	{
		private readonly object mLock = new object();
		/// <summary>
		/// Sorted by descending Priority after any prioritized subscribe. List.Sort is not stable,
		/// so subscribers with equal priority may change their relative order.
		/// </summary>
		private readonly List<SubscriberInfo> mSubscribers = new List<SubscriberInfo>();

		[DebuggerDisplay("{Subscriber}")]
		public class SubscriberInfo
		{
			public T Subscriber { get; set; }
			public int Priority { get; set; } = -1;
		}

		/// <summary>
		/// The number of subscribers.
		/// </summary>
		public int SubscriberCount
		{
			get
			{
				return mSubscribers.Count;
			}
		}

		/// <summary>
		/// Gets the list of subscribers.
		/// </summary>
		public IEnumerable<T> Subscribers
		{
			get
			{
				// Returns a snapshot array, so callers can iterate while subscriptions change.
				return mSubscribers.Select(s => s.Subscriber).ToArray();
			}
		}

		/// <summary>
		/// Subscribes the target subscriber to the events.
		/// Only subscribes if it is not already subscribed.
		/// </summary>
		/// <param name="events"></param>
		public void SubscribeEvents(T events)
		{
			if(events == null)
			{
				throw new ArgumentNullException(nameof(events));
			}

			lock(mLock)
			{
				var existing = mSubscribers.FirstOrDefault(s => s.Subscriber == events);
				if(existing == null)
				{
					// Plain subscriptions are appended with priority -1 and do not trigger a
					// re-sort.
					mSubscribers.Add(new SubscriberInfo() { Subscriber = events });
				}
			}
		}

		/// <summary>
		/// Subscribes the target subscriber to the events. Only subscribes if it is not already subscribed.
		/// </summary>
		/// <param name="events"></param>
		/// <param name="priority">Indicates the priority in executing the subscriber. Large number = high priority</param>
		public void SubscribeEvents(T events, int priority)
		{
			lock(mLock)
			{
				SubscribeEvents(events);
				// Subscribing again with a priority updates the existing entry instead of adding a new
				// one.
				var subscriber = mSubscribers.First(s => s.Subscriber == events);
				subscriber.Priority = priority;
				// sorting by largest number first. Lower number = less priority
				mSubscribers.Sort(this);
			}
		}

		/// <summary>
		/// Unsubscribes the target subscriber from the events.
		/// </summary>
		/// <param name="events"></param>
		public void UnsubscribeEvents(T events)
		{
			if(events == null)
			{
				throw new ArgumentNullException(nameof(events));
			}

			lock(mLock)
			{
				var existing = mSubscribers.FirstOrDefault(s => s.Subscriber == events);
				if(existing != null)
				{
					mSubscribers.Remove(existing);
				}
			}
		}

		public int Compare(SubscriberInfo x, SubscriberInfo y)
		{
			// The arguments are swapped to sort in descending order: priorities 10, -1, 5 become
			// 10, 5, -1.
			return y.Priority.CompareTo(x.Priority);
		}
	}
}
