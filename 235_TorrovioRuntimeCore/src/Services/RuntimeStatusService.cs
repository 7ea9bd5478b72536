/*
 * Holds the runtime's current status and lets threads block until a particular status is reached.
 * SetStatus stores a value only when it differs, releases matching waiters, then raises
 * StatusChanged. WaitForStatus returns at once on a match; otherwise it registers an entry built
 * on a manual-reset event, blocks on it, then removes and disposes the entry. mWaitList is both
 * the waiter list and the lock guarding it.
 */
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using System;
using System.Collections.Generic;

namespace Torrovio.Runtime.Core.Services
{
    [RaltaRix.Service(typeof(IRuntimeStatusService), ServiceType.Single, SupportedContainers.SdkRuntime | SupportedContainers.FullFramework | SupportedContainers.Designer | SupportedContainers.Studio)]
    public class RuntimeStatusService : IRuntimeStatusService, IDisposable
    {
        private readonly ISyncEventFactory mSyncEventFactory;
        private bool mDisposing;
        private RuntimeStatus mStatus = RuntimeStatus.Unknown;
        private readonly List<RuntimeStatusWaitInfo> mWaitList = new List<RuntimeStatusWaitInfo>();

        public RuntimeStatusService(ISyncEventFactory syncEventFactory)
        {
            mSyncEventFactory = syncEventFactory;
        }

        public event EventHandler StatusChanged;

        public void SetStatus(RuntimeStatus status)
        {
            if (mStatus != status)
            {
                mStatus = status;
                // Waiters are released before StatusChanged handlers run.
                ProcessWaitList(status);

                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public RuntimeStatus GetStatus()
        {
            return mStatus;
        }

        public void WaitForStatus(RuntimeStatus waitForStatus)
        {
            WaitForStatus(waitForStatus, -1);
        }

        public bool WaitForStatus(RuntimeStatus waitForStatus, int timeoutMilliseconds)
        {
            if (waitForStatus == GetStatus())
            {
                return true;
            }

            var syncEvent = mSyncEventFactory.CreateManualResetEvent(false);
            var waitInfo = new RuntimeStatusWaitInfo(waitForStatus, syncEvent);
            lock (mWaitList)
            {
                // Checked again under the lock because ProcessWaitList takes the same lock, so
                // once the entry is added, any later status change will see it.
                if (waitForStatus == GetStatus())
                {
                    waitInfo.Dispose();
                    return true;
                }
                mWaitList.Add(waitInfo);
            }
            var result = waitInfo.Wait(timeoutMilliseconds);
            lock (mWaitList)
            {
                // Runs whether the wait succeeded or not; List.Remove just returns false if
                // ProcessWaitList already removed the entry.
                mWaitList.Remove(waitInfo);
                waitInfo.Dispose();
            }
            return result;
        }

        public void Dispose()
        {
            if (mDisposing)
            {
                return;
            }

            // Later calls return early, so each remaining waiter is released only once.
            mDisposing = true;
            lock (mWaitList)
            {
                foreach (var info in mWaitList)
                {
                    info.Release();
                    info.Dispose();
                }
                mWaitList.Clear();
            }
        }

        private void ProcessWaitList(RuntimeStatus status)
        {
            lock (mWaitList)
            {
                // Iterates over a copy so entries can be removed from mWaitList inside the loop.
                foreach (var info in mWaitList.ToArray())
                {
                    // Timed-out entries are dropped without being released.
                    if (info.TimedOut)
                    {
                        mWaitList.Remove(info);
                    }
                    else if (info.WaitForStatus == status)
                    {
                        info.Release();
                        mWaitList.Remove(info);
                    }
                }
            }
        }
    }
}
