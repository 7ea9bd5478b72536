using System;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    /// <summary>
    /// An event that the virtual control discovered in the remote application, by name.
    /// </summary>
    public class DiscoveredEventArgs : EventArgs
    {
        public DiscoveredEventArgs(string eventName)
        {
            EventName = eventName;
        }

        public string EventName { get; }
    }
}
