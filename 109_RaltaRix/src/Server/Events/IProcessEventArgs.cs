/*
 * Arguments for process events: when the event happened and the id of the process involved.
 */
using System;

namespace RaltaRix.Server.Events
{
    public interface IProcessEventArgs
    {
        DateTime TimeStamp { get; }
        int ProcessId { get; }
    }
}
