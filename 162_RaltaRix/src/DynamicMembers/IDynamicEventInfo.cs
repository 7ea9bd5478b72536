using System;

namespace RaltaRix.DynamicMembers
{
    /// <summary>
    /// This interface is available to enable more sophisticated binding to .NET
    /// proxies when attaching and removing events.
    /// </summary>
    public interface IDynamicEventInfo
    {
        /// <summary>
        /// Retrieves the type of the event handler.
        /// </summary>
        Type EventHandlerType { get; }

        /// <summary>
        /// Adds the given delegate to the event handler collection on the specified object
        /// or interface.
        /// </summary>
        /// <param name="target">The target object to add the event listener to.</param>
        /// <param name="handler">The DynamicEventHandler instance to add to the event handler collection.</param>
        void AddEventHandler(Object target, Delegate handler);

        /// <summary>
        /// Removes the given delegate from the event handler collection on the specified object
        /// or interface.
        /// </summary>
        /// <param name="target">The target object to attempt to remove the event listener from.</param>
        /// <param name="handler">The DynamicEventHandler instance to remove from the event handler collection.</param>
        void RemoveEventHandler(Object target, Delegate handler);
    }
}
