using System;
using Torrovio.Remoting.ExpressTranslators;

namespace RaltaRix.Translators.DotNet.Virtual
{
    /// <summary>
    /// An object whose events are listened to (DynamicEventSink) may implement this to be told, after a subscriber was
    /// sent one of its events, which event of which object handle fired and with what arguments.
    /// </summary>
    public interface ITestableEvent
    {
        /// <summary>Called with the object handle, the event name and the event's arguments; null when nobody listens.</summary>
        Action<ulong, string, ExpressEventArgs> FiredDelegate { get; }
    }
}
