using System;
using System.Diagnostics;

namespace Torrovio.Xray
{
    /// <summary>
    /// Trace message raised as an event. Its properties are settable, so every handler that
    /// receives this instance sees changes made by earlier ones.
    /// </summary>
    public class XrayEventArgs : EventArgs
    {
        public string EventType { get; set; }
        public string EventDetails { get; set; }
        public TraceLevel EventLevel { get; set; }

        public XrayEventArgs(string eventType, string eventDetails, System.Diagnostics.TraceLevel eventLevel)
        {
            this.EventType = eventType;
            this.EventDetails = eventDetails;
            this.EventLevel = eventLevel;
        }
    }
}
