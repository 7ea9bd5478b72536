/*
 * Exception that only carries a caller-supplied message, for an invoke that did not complete in
 * time.
 */
using System;

namespace Torrovio.Remoting
{
    /// <summary>
    /// Exception that indicates that timeout. possible reasons are (1) the application stop responding (2) the title is loading in a very slow mode
    /// </summary>
    public class InvokeTimeoutException : ApplicationException
    {
        public InvokeTimeoutException(string message) : base(message)
        {

        }
    }
}
