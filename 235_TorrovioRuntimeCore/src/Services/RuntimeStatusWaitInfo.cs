/*
 * Pairs a runtime status to wait for with a sync event. A waiter blocks in Wait while another
 * party calls Release to set the event. Dispose drops the event, so later Wait calls return false
 * at once and Release does nothing.
 */
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using System;

namespace Torrovio.Runtime.Core.Services
{
    internal class RuntimeStatusWaitInfo : IDisposable
    {
        public RuntimeStatusWaitInfo(RuntimeStatus waitForStatus, ISyncEvent syncEvent)
        {
            WaitForStatus = waitForStatus;
            SyncEvent = syncEvent;
        }

        public RuntimeStatus WaitForStatus { get; }
        public ISyncEvent SyncEvent { get; private set; }

        public bool TimedOut { get; private set; }

        /// <summary>
        /// TimedOut is set to the opposite of the event's Wait result; when already disposed, false
        /// is returned and TimedOut keeps its prior value.
        /// </summary>
        public bool Wait(int timeoutMilliseconds)
        {
            if (SyncEvent == null)
            {
                return false;
            }

            var isTimeout = SyncEvent.Wait(timeoutMilliseconds);
            TimedOut = !isTimeout;
            return isTimeout;
        }

        public void Release()
        {
            SyncEvent?.Set();
        }

        public void Dispose()
        {
            SyncEvent?.Dispose();
            SyncEvent = null;
        }
    }
}
