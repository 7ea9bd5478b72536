/*
 * Holds process-wide connection-delay state in static members: a manual-reset event, an optional
 * first-disconnect timeout in milliseconds, a list of pending messages and a waiting flag.
 * SetConnectionDelay first signals the event and discards any pending messages. Then, for a
 * positive timeout while not connected, it unsignals the event and records the timeout, so
 * HasConnectionTimeout reports true. Once any timeout value is stored, including the zero written
 * by ResetDefaultTimeout, later calls are ignored unless setMany is true.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.Universal
{
    public static class ConnectionDelayInfo
    {
        private const string ClassName = nameof(ConnectionDelayInfo);
        private const int DEFAULT_DISCONNECT_TIMEOUT = 0;

        /// <summary>
        /// Starts signalled, so waiters pass until SetConnectionDelay resets it for a pending
        /// timeout.
        /// </summary>
        public static ManualResetEvent FirstDisconnectEvent { get; set; } = new ManualResetEvent(true);
        private static int? _firstDisconnectTimeout = null;
        public static int? FirstDisconnectTimeout
        {
            get => _firstDisconnectTimeout;
            set => _firstDisconnectTimeout = value;
        }

        public static List<object> PendingMessages { get; set; } = new List<object>();
        public static bool WaitingForNextConnect { get; set; } = false;

        public static void SetConnectionDelay(int disconnectTimeoutMs, bool setMany, bool connected)
        {
            string methodName = $"{ClassName}.SetConnectionDelay";

            // Any stored value, even 0, blocks calls with setMany false. For example, after (5000,
            // false, false) a second call (3000, false, false) returns here and 5000 stays.
            if (FirstDisconnectTimeout != null && setMany == false)
            {
                TraceMessage($"Ignoring due to previously processed connection delay", methodName);
                return;
            }

            // Connect is always set before an actual disconnect and therefore we can 
            // initialize before setting the semaphore
            FirstDisconnectEvent.Set();
            WaitingForNextConnect = false;

            if (PendingMessages.Count > 0)
            {
                lock (PendingMessages)
                {
                    TraceMessage($"Deleting {PendingMessages.Count} orphaned message(s)",
                        methodName, TraceLevel.Error);

                    PendingMessages.Clear();
                }
            }

            // A zero or negative timeout, or an already connected state, leaves the event
            // signalled and the stored timeout unchanged.
            if (disconnectTimeoutMs > 0 && connected == false)
            {
                TraceMessage($"Setting timeout to {disconnectTimeoutMs}", methodName);

                FirstDisconnectEvent.Reset();
                FirstDisconnectTimeout = disconnectTimeoutMs;
            }
            else
            {
                TraceMessage($"Ignoring timeout {disconnectTimeoutMs} milliseconds, " +
                    $"connected = {connected}", methodName);
            }
        }

        public static bool HasConnectionTimeout()
        {
            // Null and 0 both count as no timeout; only a positive value returns true.
            return (FirstDisconnectTimeout != null
                && FirstDisconnectTimeout > DEFAULT_DISCONNECT_TIMEOUT);
        }

        public static void ResetDefaultTimeout() => FirstDisconnectTimeout = DEFAULT_DISCONNECT_TIMEOUT;

        #region Diagnostics

        public static void TraceMessage(string message, string methodName, TraceLevel traceLevel = TraceLevel.Info)
        {
            string messagePrefix = $"ConnectDelay: ";

            Diagnostic.Trace(traceLevel, TraceCategory.WEB, $"{messagePrefix}{methodName}: {message}");
        }

        #endregion // Diagnostics
    }
}
