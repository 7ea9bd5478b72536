using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Torrovio.Shared.System.Services
{
    [ExcludeFromCodeCoverage]
    public class AutoResetSynchEvent : ISyncEvent, IDisposable
    {
        private AutoResetEvent mResetEvent;

        public AutoResetSynchEvent(bool initialState)
        {
            mResetEvent = new AutoResetEvent(initialState);
        }

        public WaitHandle WaitHandle => mResetEvent;

        // looking takes the signal of an auto reset event: it is given back
        public bool IsSet => mResetEvent == null || mResetEvent.WaitOne(0) && mResetEvent.Set();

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
            mResetEvent?.WaitOne();
        }

        public bool Wait(int timeout)
        {
            return mResetEvent?.WaitOne(timeout) ?? false;
        }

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
