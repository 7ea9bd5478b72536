/*
 * A non-shared window event handler that UI Automation calls directly and that re-raises each
 * notification as EventFired with WindowEventArgs.
 */
using UIAutomationClient;

namespace Torrovio.UIAutomation.EventHandlers
{
    /// <summary>
    /// Window event handler implementation of a base classes.
    /// </summary>
    internal class WindowEventHandler : BaseEventHandler, IUIAutomationEventHandler
    {
        public bool EventSubscribed
        {
            get; set;
        }

        /// <summary>
        /// Handles windows triggered API calls. Inherits from IUIAutomationEvent interface.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="eventId"></param>
        public void HandleAutomationEvent(IUIAutomationElement element, int eventId)
        {
            // Every delivered event ID is wrapped as it comes, so any ID other than WindowOpened
            // is labeled "WindowClosed".
            FireEventFiredEvent(element, new WindowEventArgs(eventId, element.GetRuntimeId()));
        }
    }
}
