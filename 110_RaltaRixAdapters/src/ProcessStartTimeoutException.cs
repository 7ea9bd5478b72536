/*
 * Exception that carries only a message, about a process that failed to start in time.
 */
using System;

namespace RaltaRix.Adapters
{
    public class ProcessStartTimeoutException : Exception
    {
        public ProcessStartTimeoutException(string message) : 
            base(message) {}
    }
}
