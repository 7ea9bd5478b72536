/*
 * Forwards UI Automation focus-changed notifications to managed listeners through a single shared
 * instance. A private nested handler object is registered with the shared IUIAutomation instance
 * and relays each callback to OnNativeFocusChangedEvent. That method raises EventFired with the
 * name "FocusChanged" and the element's runtime ID. The base class decides when SubscribeToEvent
 * and UnsubscribeFromEvent run, based on the listener count, and removal is handed to
 * AsynchronousEventUnsubscription.
 */
using Torrovio.UIAutomation;
using UIAutomationClient;

namespace Torrovio.UIAutomation.EventHandlers
{
    /// <summary>
    /// Singleton instance of an event handler that monitors focus changed. Exists as a singleton because we only want to process
    /// this event once per consuming web service in the adapter service.
    /// </summary>
    internal class FocusChangedEventHandler : SingletonEventHandler<FocusChangedEventHandler>
    {
        #region Class Constants
        private const string NAME = "FocusChanged";
        #endregion

        #region Private Variables
        /// <summary>
        /// The same handler object must be given to both add and remove, since the removal call
        /// identifies the registration by that object; it is created once and kept readonly.
        /// </summary>
        private readonly NativeFocusChangedHandler mNativeFocusChangedHandler;

        /// <summary>
        /// Hide constructor to prevent creation of an instance through construction.
        /// </summary>
        private FocusChangedEventHandler()
        {
            // The constructor is private and runs only through GetInstance, which creates the
            // instance by reflection.
            mNativeFocusChangedHandler = new NativeFocusChangedHandler(this);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Calls when native event handler receives an event from UI Automation.
        /// </summary>
        /// <param name="element"></param>
        public void OnNativeFocusChangedEvent(IUIAutomationElement element)
        {
            // GetRuntimeId is called on the element during the callback itself, on the thread that
            // delivered the notification.
            FireEventFiredEvent(element, new EventHandlerEventArgs(NAME, element.GetRuntimeId()));
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Class that is passed into UI Automation's AddFocusChangedEventHandler() method to register a 
        /// native callback.
        /// ** IMPORTANT ** It is critical that this class not become visible to COM; otherwise, UI Automation
        /// may not be able to let go of the reference we have given it (to avoid a memory leak).
        /// </summary>
        private class NativeFocusChangedHandler : IUIAutomationFocusChangedEventHandler
        {
            private readonly FocusChangedEventHandler mOwnerHandler;

            public NativeFocusChangedHandler(FocusChangedEventHandler handler)
            {
                // Holds a strong reference back to the owner, so the owner stays reachable for as
                // long as UI Automation keeps this handler.
                mOwnerHandler = handler;
            }

            public void HandleFocusChangedEvent(IUIAutomationElement element)
            {
                mOwnerHandler.OnNativeFocusChangedEvent(element);
            }
        }
        /// <summary>
        /// Subscribes to the native UI Automation event for focus changed.
        /// </summary>
        protected override void SubscribeToEvent()
        {
            // A fresh default cache request is created for each subscription. Focus changes are
            // registered without any root element or scope.
            UIAutomationUtilities.UIAutomation.AddFocusChangedEventHandler(
                UIAutomationUtilities.UIAutomation.CreateCacheRequest(), mNativeFocusChangedHandler);
        }

        /// <summary>
        /// Handle window event unsubscription asynchronously on a separate thread.
        /// 
        /// ** IMPORTANT ** It's critical to avoid unsubscribing events on the same thread as
        /// any UI Automation event handler since it will cause the registered UIAutomation
        /// instance to enter an invalid state in which the UI Automation server will exit, and
        /// result in your process ending abruptly and silently as well (Debugger will not even
        /// catch an unhandled exception - Just shows "The thread was exited").
        /// </summary>
        protected override void UnsubscribeFromEvent()
        {
            // The lambda captures the handler field, so the later removal passes the exact object
            // that was added.
            AsynchronousEventUnsubscription.Unsubscribe(NAME, () =>
                UIAutomationUtilities.UIAutomation.RemoveFocusChangedEventHandler(mNativeFocusChangedHandler));
        }
        #endregion
    }
}
