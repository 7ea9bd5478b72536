/*
 * Event data that carries only the integer HLLAPI handle that raised an asynchronous notification,
 * set once through the constructor but still writable afterwards.
 */
using System;

namespace RaltaRix.Adapters.Text.Host.WinHllapi;

/// <summary>
/// Provides simple event details for events of this type.
/// </summary>
public class AsyncIntNotificationEventArgs : EventArgs
{
    /// <summary>
    /// Provides a HLLAPI handle.
    /// </summary>
    public int Handle { get; set; }

    /// <summary>
    /// Defines a strongly typed constructor that enforces its required properties.
    /// </summary>
    /// <param name="handle">The HLLAPI handle that initiated this event.</param>
    public AsyncIntNotificationEventArgs(int handle)
        : base()
    {
        this.Handle = handle;
    }
}
