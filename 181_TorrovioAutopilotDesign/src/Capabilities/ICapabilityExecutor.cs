/*
 * Runs capabilities one at a time and exposes their state: whether one is running, which is active
 * and which ran last. It raises an event after each execution.
 */
using System;

namespace Torrovio.Autopilot.Design.Capabilities
{
    public interface ICapabilityExecutor
    {
        /// <summary>
        /// Notifies that a capability has been executed
        /// </summary>
        event EventHandler CapabilityExecuted;

        /// <summary>
        /// Determines if a capability is being executed
        /// </summary>
        bool ExecutionInProgress { get; }

        /// <summary>
        /// Gets the current active capability
        /// </summary>
        ICapability ActiveCapability { get; }

        /// <summary>
        /// Gets the most recentlyexecuted capability, null if none have been executed since the autopilot chat window was openeds
        /// </summary>
        ICapability LastExecutedCapability { get; }

        /// <summary>
        /// Executes the given capability
        /// </summary>
        /// <param name="capability">the capability to execute</param>
        void Execute(ICapability capability);
    }
}
