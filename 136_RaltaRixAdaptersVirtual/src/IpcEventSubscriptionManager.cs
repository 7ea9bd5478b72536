/*
 * Counts references to IPC event subscriptions, one counter per event key, so that only the first
 * subscriber subscribes to the underlying IPC event. It also runs the unsubscription delegate once
 * the last subscriber has gone. AddSubscription creates the counter for a new key and tells the
 * caller to subscribe. RemoveSubscription takes the entry out of the map when the last reference
 * is about to go, then decrements outside the lock, because reaching zero invokes the delegate,
 * which may call back in. Dispose empties the map and drives every counter to zero.
 * VirtualTargetEventArgs pairs a target with its parent.
 */
using System;
using System.Diagnostics.Contracts;

namespace RaltaRix.Adapters.Virtual
{
    #region IpcEventRefCounter.cs
    /// <summary>
    /// Holds the count for one event key together with the delegate that unsubscribes from the IPC
    /// event.
    /// </summary>
    internal class IpcEventRefCounter
    {
        public IpcEventRefCounter(object eventKey, EventHandler unsubscriptionDelegate)
        {
            mEventKey = eventKey;
            RefCount = 0;
            mUnsubscriptionDelegate = unsubscriptionDelegate;
        }

        public int RefCount
        {
            get;
            private set;
        }

        public void AddSubscriptionRef()
        {
            RefCount++;
        }

        /// <returns>True if the reference count reached 0.</returns>
        public bool RemoveSubscriptionRef()
        {
            // The count never goes below zero. For example, a count of 2 becomes 1 and returns
            // false; a second call makes it 0, invokes the delegate and returns true. A call at 0
            // invokes the delegate again.
            if (RefCount > 0)
            {
                RefCount--;
            }
            if (RefCount == 0)
            {
                //unsubscribe from the ipc event if we have one
                mUnsubscriptionDelegate?.Invoke(this, EventArgs.Empty);
                return true;
            }
            return false;
        }

        #region Members
        private object mEventKey;
        private EventHandler mUnsubscriptionDelegate;
        #endregion
    }
    #endregion

    #region IpcEventSubscriptionManager.cs

    /// <summary>
    /// Manage IPC event subscriptions for multiple subscribers.
    /// </summary>
    /// <remarks>
    /// This object is used for ref couting a single IPC event
    /// subscription for more than one event subscriber, and while providing a common
    /// code base for a common tear-down model in IPC event subscribers.
    ///
    /// NOTE: In order to use this object it is important that each object that returns
    /// non-null from AddSubscription must later call RemoveSubscription in the object's
    /// Dispose() method.
    /// </remarks>
    public class IpcEventSubscriptionManager
    {
        public void Dispose()
        {
            //we'll have to call RemoveSubscriptionRef for each ref counter from ouside
            //of the lock object since it may call back to perform removals
            IpcEventRefCounter[] actualCounters = null;
            lock (mLock)
            {
                // The counters are copied and the map cleared under the lock, so the delegates
                // that run later see no entries.
                actualCounters = new IpcEventRefCounter[mSubscriptions.Count];
                mSubscriptions.Values.CopyTo(actualCounters, 0);
                mSubscriptions.Clear();
            }

            if (actualCounters != null)
            {
                foreach (IpcEventRefCounter counter in actualCounters)
                {
                    // A counter at count n needs n calls to reach zero and return true, so each
                    // delegate fires exactly once; a counter already at zero fires on the first
                    // call.
                    while (!counter.RemoveSubscriptionRef()) //decrement the ref until it reaches 0
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Subscribe to the IPC event using the given key.
        /// </summary>
        /// <remarks>
        /// Each unique key requires its own reference counter.  If the current reference count is 0, this
        /// method will return true, in which case the client should subscribe to its IPC event.
        /// If false is
        /// returned the caller should NOT subscribe to the IPC event, as this means that the IPC
        /// event has already been subscribed to using the given key and managed reference count.
        ///
        /// Callers can pass the event hander to be called when the event reference count hits 0.
        /// This implementaiton relies on that to unsubscribe the caller from the ipc event.
        ///
        /// The event key must be unique per event and its message dispatcher.
        /// </remarks>
        /// <param name="eventKey"></param>
        /// <param name="unsubscriptionDelegate"></param>
        /// <returns></returns>
        public bool AddSubscription(object eventKey, EventHandler unsubscriptionDelegate)
        {
            bool shouldSubscribe = false;

            lock (mLock)
            {
                // For an existing key, only the count is raised, and the new
                // unsubscriptionDelegate is ignored in favour of the first one.
                if (!mSubscriptions.ContainsKey(eventKey))
                {
                    mSubscriptions[eventKey] = new IpcEventRefCounter(eventKey, unsubscriptionDelegate);
                    shouldSubscribe = true;
                }
                // For example, the first call for a key gives count 1 and returns true, and a
                // second call gives count 2 and returns false.
                mSubscriptions[eventKey].AddSubscriptionRef();
            }
            return shouldSubscribe;
        }

        /// <param name="eventKey"></param>
        public void RemoveSubscription(object eventKey)
        {
            IpcEventRefCounter counter = null;

            lock (mLock)
            {
                // An unknown key is ignored, and counter stays null.
                if (mSubscriptions.ContainsKey(eventKey))
                {
                    counter = mSubscriptions[eventKey];
                    //after removing this counter, re-evaluate ref count to allow
                    //for unsubscription on a 0 refcount
                    if (counter.RefCount <= 1)
                    {
                        // Removing the entry here lets a later AddSubscription for the same key
                        // create a new counter and return true.
                        mSubscriptions.Remove(eventKey);
                    }
                }
            }
            // Runs outside the lock because the unsubscription delegate may call back into this
            // manager. At count 1 the entry is already gone, the count drops to 0 and the delegate
            // runs.
            counter?.RemoveSubscriptionRef(); //decrement the ref
        }
        #region Members
        /// <summary>
        /// Guards only the dictionary; counter decrements happen after the lock is released.
        /// </summary>
        private readonly object mLock = new object();
        private System.Collections.Generic.Dictionary<object, IpcEventRefCounter>
          mSubscriptions = new System.Collections.Generic.Dictionary<object, IpcEventRefCounter>();
        #endregion
    }
    #endregion


    /// <summary>
    /// Immutable event data carrying a target and its parent, both fixed at construction.
    /// </summary>
    public class VirtualTargetEventArgs : EventArgs
    {
        public VirtualTargetEventArgs(ITarget target, ITarget parent)
        {
            mTarget = target;
            mParent = parent;
        }

        private readonly ITarget mTarget;

        public ITarget Target
        {
            get { return mTarget; }
        }

        private readonly ITarget mParent;
        public ITarget Parent
        {
            get { return mParent; }
        }
    }

}
