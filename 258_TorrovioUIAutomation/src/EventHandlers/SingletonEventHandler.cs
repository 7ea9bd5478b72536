/*
 * Gives each derived handler type one lazily created shared instance and counts the listeners
 * attached to its EventFired event. The first listener added causes SubscribeToEvent to register
 * the native UI Automation handler. Removing the last listener causes UnsubscribeFromEvent. Adding
 * and removing are serialized by a per-instance lock, so the count and the native subscription
 * change together.
 */
using RaltaRix.Diagnostics;
using System;
using UIAutomationClient;

namespace Torrovio.UIAutomation.EventHandlers
{
    /// <summary>
    /// Singleton event handler class that supports multiple events.
    /// </summary>
    /// <typeparam name="T">Instance of singleton.</typeparam>
    internal abstract class SingletonEventHandler<T> : BaseEventHandler where T : SingletonEventHandler<T>
    {
        /// <summary>
        /// Static fields of a generic class exist once per closed type, so each T has its own
        /// instance, instance lock and class name.
        /// </summary>
        private static T mHandlerInstance;
        /// <summary>
        /// Number of listeners currently attached; changed only while mAddRemoveLock is held.
        /// </summary>
        private int mEventListenerCount;

        private static string mClassName = "SingletonEventHandler<" + typeof(T).Name + ">";

        #region Protected Methods
        protected abstract void SubscribeToEvent();
        protected abstract void UnsubscribeFromEvent();

        protected SingletonEventHandler()
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the singleton instance
        /// </summary>
        /// <returns></returns>
        public static T GetInstance()
        {
            lock (mInstanceLock)
            {
                if (mHandlerInstance == null)
                {
                    // Passing true lets CreateInstance reach the private constructors of derived
                    // classes. The check runs under mInstanceLock, so at most one instance is ever
                    // created per T.
                    mHandlerInstance = Activator.CreateInstance(typeof(T), true) as T;
                }
            }
            return mHandlerInstance;
        }
        #endregion Public Methods

        #region Add/Remove EventFired
        /// <summary>
        /// Event fired whenever the native event handler receives an event from UI Automation
        /// </summary>
        public override event EventFiredDelegate EventFired
        {
            add
            {
                lock (mAddRemoveLock)
                {
                    // The delegate is combined before the count is updated, so a native event that
                    // arrives as soon as the subscription is made already finds this listener.
                    base.EventFired += value;
                    OnEventListenerAdded();
                }
            }
            remove
            {
                lock (mAddRemoveLock)
                {
                    base.EventFired -= value;
                    OnEventListenerRemoved();
                }
            }
        }
        #endregion

        #region Native Event Handler
        private static object mInstanceLock = new object();

        #endregion Native Event Handler

        #region Private Methods
        protected void OnEventListenerAdded()
        {
            string methodName = mClassName + ".OnEventListenerAdded";

            // Example: the first add takes the count from 0 to 1 and subscribes; a second add
            // takes it to 2 and only logs "Adding event listener 2".
            mEventListenerCount++;
            if (mEventListenerCount == 1)
            {
                // This is the first time an event listener for this event was added for this process
                // So we need to subscribe to the native event...
                Diagnostic.TraceVerbose(
                    TraceCategory.ADAPTERS,
                    methodName + ": Subscribing to native event");

                SubscribeToEvent();

                Diagnostic.TraceVerbose(
                    TraceCategory.ADAPTERS,
                    methodName + ": Done Subscribing to native event");
            }
            else
            {
                Diagnostic.TraceVerbose(
                    TraceCategory.ADAPTERS,
                    $"{methodName}: Adding event listener {mEventListenerCount}");
            }
        }

        private void OnEventListenerRemoved()
        {
            string methodName = mClassName + ".OnEventListenerRemoved";

            // Example: with 2 listeners, one removal leaves 1 and logs "Removing event listener
            // 2"; the next leaves 0 and unsubscribes; a further removal goes to -1 and is reset to
            // 0 without unsubscribing again.
            mEventListenerCount--;
            if (mEventListenerCount < 0)
            {
                mEventListenerCount = 0;
            }
            else if (mEventListenerCount == 0)
            {
                // This is the last event listener for this event, so we need to unsubscribe from
                // the native event...
                UnsubscribeFromEvent();
            }
            else
            {
                Diagnostic.TraceVerbose(
                    TraceCategory.ADAPTERS,
                    $"{methodName}: Removing event listener {mEventListenerCount + 1}");
            }
        }
        #endregion Private Methods
        #region private attributes
        private readonly object mAddRemoveLock = new object();
        #endregion
    }
}
