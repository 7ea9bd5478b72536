/*
 * Signals that the Abbyy engine could not be licensed: Message is always the same fixed text, and
 * the caller's detail is kept separately.
 */
namespace RaltaRix.OCR
{
    using System;

    /// <summary>
    /// A custom exception, specifically intended for Abbyy Licensing issues
    /// </summary>
    public class AbbyyLicensingException : Exception
    {
        public string SpecificMessage { get; private set; }

        /// <summary>
        /// Constructor with a specific message for the exception
        /// </summary>
        /// <param name="message">The specific message for this exception</param>
        public AbbyyLicensingException(string message) : base( "Could not License Abbyy Engine.")
        {
            // The detail goes here and not into Message, so callers must read SpecificMessage to
            // learn the cause.
            this.SpecificMessage = message;
        }

    }
}
