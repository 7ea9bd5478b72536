/*
 * Event arguments for window events, carrying the numeric UI Automation event ID together with a
 * readable name and the runtime ID.
 */
using Torrovio.UIAutomation;
using System;

namespace Torrovio.UIAutomation.EventHandlers
{
    /// <summary>
    /// Event arguments passed as a parameter in the EventFired event.
    /// </summary>
    public class WindowEventArgs : EventHandlerEventArgs
    {
        #region Window Event Constants
        private const string WINDOW_OPENED_NAME = "WindowOpened";
        private const string WINDOW_CLOSED_NAME = "WindowClosed";
        #endregion
        /// <summary>
        /// Event id which represents either Windows 'WindowOpened' or 'WindowClosed'.
        /// </summary>
        public int EventId
        {
            get;
            set;
        }

        /// <summary>
        /// Constructs an instance of this class (internal)
        /// </summary>
        internal WindowEventArgs(int eventId, Array runtimeId) 
            : base(eventId == (int)UIAutomationClient.UIA_EventIds.UIA_Window_WindowOpenedEventId ? 
                        WINDOW_OPENED_NAME : WINDOW_CLOSED_NAME, runtimeId)
        {
            // The name was already chosen in the base call: the WindowOpened ID yields
            // "WindowOpened", and every other ID, not only WindowClosed, yields "WindowClosed".
            EventId = eventId;
            
        }
    }
}
