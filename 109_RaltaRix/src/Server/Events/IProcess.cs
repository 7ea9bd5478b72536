/*
 * Read-only identity of a process: a Guid key plus its name and description.
 */
using System;

namespace RaltaRix.Server.Events
{
    public interface IProcess
    {
        Guid ProcessKey { get; }
        string ProcessName { get; }
        string ProcessDescription { get; }
    }
}
