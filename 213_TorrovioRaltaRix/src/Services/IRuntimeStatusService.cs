/*
 * Declares runtime lifecycle states and a service to set, read and wait for them, with a
 * StatusChanged event.
 */
using System;

namespace Torrovio.RaltaRix.Services
{
    /// <summary>
    /// Unknown is the first member, with value zero, so it is the default for an unset
    /// RuntimeStatus.
    /// </summary>
    public enum RuntimeStatus
    {
        Unknown,
        Starting,
        Started,
        Stopping,
        Stopped
    }

    public interface IRuntimeStatusService
    {
        event EventHandler StatusChanged;

        void SetStatus(RuntimeStatus status);

        RuntimeStatus GetStatus();

        void WaitForStatus(RuntimeStatus waitForStatus);

        /// <summary>
        /// Only this timed overload returns a bool; the untimed one returns nothing.
        /// </summary>
        bool WaitForStatus(RuntimeStatus waitForStatus, int timeoutMilliseconds);
    }
}
