/*
 * Event data carrying only the name of a context; the type is marked serializable and the name
 * cannot change after construction.
 */
using System;

namespace RaltaRix.Runtime
{
    /// <summary>
    /// Event arguments for sandbox
    /// </summary>
    [Serializable]
    public class ContextEventArgs : EventArgs
    {
        public ContextEventArgs(string contextName)
        {
            ContextName = contextName;
        }

        public readonly string ContextName;
    }
}
