/*
 * Defines the argument type raised to listeners, which pairs an event name with the runtime ID of
 * the element that raised it. Also defines a base class that owns the EventFired event. Subclasses
 * receive native UI Automation callbacks and call FireEventFiredEvent to pass them on.
 */
using Torrovio.UIAutomation;
using System;
using UIAutomationClient;

namespace Torrovio.UIAutomation.EventHandlers
{
    /// <summary>
    /// Event arguments used for base event handler event.
    /// </summary>
    public class EventHandlerEventArgs: EventArgs
    {
        /// <summary>
        /// Gets the name of the event
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the native runtime id of the element in which the event was generated on
        /// </summary>
        public Array RuntimeId { get; }

        /// <summary>
        /// Creates an instance of event handler event args.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="runtimeId"></param>
        public EventHandlerEventArgs(string name, Array runtimeId)
        {
            Name = name;
            // RuntimeId is the raw array from UI Automation;
            // UIAutomationUtilities.RuntimeIdToString formats it as hex text for logs.
            RuntimeId = runtimeId;
        }
    }

    /// <summary>
    /// Base event handler that holds a list of arbitrary event names. 
    /// </summary>
    internal abstract class BaseEventHandler
    {
        #region Public Events
        /// <summary>
        /// Event fired whenever the native event handler receives an event from UI Automation
        /// </summary>
        public virtual event EventFiredDelegate EventFired;
        #endregion Public Events

        #region Protected Methods
        /// <summary>
        /// Calls fire event for any subscribed parties.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="eventArgs"></param>
        protected void FireEventFiredEvent(IUIAutomationElement element, EventHandlerEventArgs eventArgs)
        {
            // The null-conditional call makes firing with no listeners a no-op. Listeners run
            // synchronously on the thread that delivered the native callback.
            EventFired?.Invoke(element, eventArgs);
        }
        #endregion Protected Methods
    }
}
