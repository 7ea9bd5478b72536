/*
 * Exception that only carries a caller-supplied message, for an invoke the agent process did not
 * handle.
 */
using System;

namespace Torrovio.Remoting
{
    /// <summary>
    /// Exception that indicates that the invoke wasn't handled by the agent process, possible reasons is incompatible installation
    /// </summary>
    public class InvokeNotHandledException : ApplicationException
    {
        public InvokeNotHandledException(string message) : base(message)
        {

        }
    }
}
