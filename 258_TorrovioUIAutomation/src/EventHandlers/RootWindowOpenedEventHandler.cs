/*
 * Reports windows opened directly under the desktop root to managed listeners through one shared
 * instance. A nested handler object is registered for the WindowOpened event on the root element's
 * children. It relays each callback to OnNativeWindowEvent, which raises EventFired with a
 * WindowEventArgs built from the event ID and the runtime ID. The inherited listener count
 * triggers the native subscription on the first listener and an asynchronous removal after the
 * last one.
 */
using Torrovio.UIAutomation;
using UIAutomationClient;

namespace Torrovio.UIAutomation.EventHandlers
{
    /// <summary>
    /// Singleton instance of an event handler that monitors window opened on desktop root.
    /// </summary>
    internal class RootWindowOpenedEventHandler : SingletonEventHandler<RootWindowOpenedEventHandler>
    {
        #region Class Constants
        private const string NAME = "Root WindowOpened";
        #endregion

        #region Private Variables
        /// <summary>
        /// Kept in a readonly field because the removal must pass the same object that was
        /// registered.
        /// </summary>
        private readonly NativeWindowEventHandler mNativeWindowEventHandler;

        /// <summary>
        /// Hide constructor to prevent creation of an instance through construction.
        /// </summary>
        private RootWindowOpenedEventHandler()
        {
            // Reached only through GetInstance, which calls this private constructor by
            // reflection.
            mNativeWindowEventHandler = new NativeWindowEventHandler(this);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Called when native event handler receives an event from UI Automation.
        /// </summary>
        /// <param name="element">An Automation Element</param>
        /// <param name="eventId">The event id</param>
        public void OnNativeWindowEvent(IUIAutomationElement element, int eventId)
        {
            // WindowOpened is the only ID registered, so these arguments are named "WindowOpened".
            FireEventFiredEvent(element, new WindowEventArgs(eventId, element.GetRuntimeId()));
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Class that is passed into UI Automation's AddAutomationEventHandler() method to register a 
        /// native callback.
        /// ** IMPORTANT ** It is critical that this class not become visible to COM; otherwise, UI Automation
        /// may not be able to let go of the reference we have given it (to avoid a memory leak).
        /// </summary>
        private class NativeWindowEventHandler : IUIAutomationEventHandler
        {
            private readonly RootWindowOpenedEventHandler mOwnerHandler;

            public NativeWindowEventHandler(RootWindowOpenedEventHandler handler)
            {
                mOwnerHandler = handler;
            }

            public void HandleAutomationEvent(IUIAutomationElement element, int eventId)
            {
                mOwnerHandler.OnNativeWindowEvent(element, eventId);
            }
        }

        /// <summary>
        /// Subscribes to the native UI Automation event for window opened on the direct children of the root node.
        /// </summary>
        protected override void SubscribeToEvent()
        {
            // TreeScope_Children on the root element limits notifications to windows that appear
            // as direct children of the desktop; windows opened deeper in the tree are not
            // reported.
            UIAutomationUtilities.UIAutomation.AddAutomationEventHandler(
              (int)UIA_EventIds.UIA_Window_WindowOpenedEventId, UIAutomationUtilities.UIAutomation.GetRootElement(),
              TreeScope.TreeScope_Children, UIAutomationUtilities.UIAutomation.CreateCacheRequest(),
                mNativeWindowEventHandler);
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
            // The root element is fetched again when the background thread runs, and the event ID
            // and handler must match the ones used when adding.
            AsynchronousEventUnsubscription.Unsubscribe(NAME, () =>
            UIAutomationUtilities.UIAutomation.RemoveAutomationEventHandler(
                (int)UIA_EventIds.UIA_Window_WindowOpenedEventId,
                UIAutomationUtilities.UIAutomation.GetRootElement(), mNativeWindowEventHandler));
        }
        #endregion
    }
}
