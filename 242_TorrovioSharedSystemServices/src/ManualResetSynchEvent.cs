/*
 * Wraps a ManualResetEventSlim behind ISyncEvent. After Dispose the wrapped event is null, so Set,
 * Reset and Wait do nothing, Wait(timeout) returns false and IsSet returns true.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Torrovio.Shared.System.Services
{
    [ExcludeFromCodeCoverage]
    public class ManualResetSynchEvent : ISyncEvent, IDisposable
    {
        private ManualResetEventSlim mResetEvent;

        public ManualResetSynchEvent(bool initialState)
        {
            mResetEvent = new ManualResetEventSlim(initialState);
        }
        public WaitHandle WaitHandle => mResetEvent?.WaitHandle;
        /// <summary>
        /// A disposed instance reports true, so code waiting on IsSet is not blocked after
        /// disposal.
        /// </summary>
        public bool IsSet => mResetEvent?.IsSet == null || mResetEvent.IsSet;

        public void Set()
        {
            mResetEvent?.Set();
        }

        public void Reset()
        {
            mResetEvent?.Reset();
        }

        public void Wait()
        {
            mResetEvent?.Wait();
        }

        public bool Wait(int timeout)
        {
            return mResetEvent?.Wait(timeout) ?? false;

        }

        /// <summary>
        /// Dispose can be called again safely; later calls find the field null.
        /// </summary>
        public void Dispose()
        {
            if (mResetEvent != null)
            {
                mResetEvent.Dispose();
                mResetEvent = null;
            }
        }
    }
}
