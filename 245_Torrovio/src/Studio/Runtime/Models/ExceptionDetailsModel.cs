using System;

namespace Torrovio.Studio.Runtime.Models
{
    /// <summary>
    /// Represents exception details for display, including timestamp, message, and stack trace.
    /// </summary>
    public class ExceptionDetailsModel
    {
        /// <summary>
        /// Gets or sets the timestamp when the exception occurred.
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the exception message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the exception stack trace.
        /// </summary>
        public string Stacktrace { get; set; }
    }
}
