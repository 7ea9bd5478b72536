/*
 * Carries event data about a messaging-host timeout: a message and a timeout count, plus two
 * values a handler may change, which are whether to retry and the timeout to use.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Mail;
using System.Threading;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Web.Universal
{
    public class MessagingHostTimeoutEventArgs : EventArgs
    {
        /// <summary>
        /// Message and TimeoutCount are fixed at construction. Retry and Timeout keep public
        /// setters, so event handlers can overwrite them.
        /// </summary>
        public MessagingHostTimeoutEventArgs(string message, int timeoutCount, bool retry, int timeout)
        {
            Message = message;
            TimeoutCount = timeoutCount;
            Retry = retry;
            Timeout = timeout;
        }

        public string Message { get; private set; }
        public int TimeoutCount { get; private set; }
        public bool Retry { get; set; }

        /// <summary>
        /// Timeout value, in case we want to reset it to some greater doubled or otherwise increases value.
        /// </summary>
        public int Timeout { get; set; }
    }
}
