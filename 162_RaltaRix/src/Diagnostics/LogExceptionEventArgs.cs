using System;
using VeracodeAttributes;

namespace RaltaRix.Diagnostics
{
    /// <summary>
    /// Stores exception event message information.
    /// </summary>
    [TorrovioVeracode(Severity = TorrovioVeracodeAttribute.TORROVIO_VC_LEVEL_OK_HIGH, Comment = "addressed")]
    public class LogExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// The message associated with the exception.
        /// </summary>
        public String Message { get; set; }

        /// <summary>
        /// The exception being logged.
        /// </summary>
        public Exception Exception { get; set; }

    
    }
}
