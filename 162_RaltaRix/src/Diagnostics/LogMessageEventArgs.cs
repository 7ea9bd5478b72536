/*
 * Carries one log entry to event handlers: its trace level, time, short and verbose text, and a
 * free-form tag, all settable and unchecked.
 */
using System;
using System.Diagnostics;
using VeracodeAttributes;

namespace RaltaRix.Diagnostics
{
    /// <summary>
    /// This class holds log message information.
    /// </summary>
    [TorrovioVeracode(Severity = TorrovioVeracodeAttribute.TORROVIO_VC_LEVEL_OK_HIGH, Comment = "addressed")]
    public class LogMessageEventArgs : EventArgs
    {
        public TraceLevel MessageType { get; set; }

        public DateTime TimeStamp { get; set; }

        public String Message { get; set; }

        public String VerboseMessage { get; set; }

        public String Tag { get; set; }
    }
}
