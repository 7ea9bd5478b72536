using System;
using System.Reflection;
using RaltaRix.DynamicMembers;

namespace RaltaRix.Utils
{
    /// <summary>
    /// Helpers for events, dynamic ones included.
    /// </summary>
    public static class EventInfoHelper
    {
        /// <summary>
        /// The delegate type of the event's handlers. A dynamic event names it itself
        /// (<see cref="IDynamicEventInfo.EventHandlerType"/>); its <see cref="EventInfo.EventHandlerType"/>
        /// would only give the parameter type of its add method.
        /// </summary>
        public static Type GetEventHandlerType(EventInfo eventInfo)
        {
            IDynamicEventInfo dynamicEventInfo = eventInfo as IDynamicEventInfo;
            return dynamicEventInfo != null ? dynamicEventInfo.EventHandlerType : eventInfo.EventHandlerType;
        }
    }
}
