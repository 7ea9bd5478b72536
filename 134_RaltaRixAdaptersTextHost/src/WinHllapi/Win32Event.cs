using System;
using System.Threading;

namespace RaltaRix.Adapters.Text.Host.WinHllapi
{
    /// <summary>
    /// A named Windows event one process creates (the adapter) and another opens and sets (the WinHLLAPI host) when it is ready.
    /// </summary>
    public class Win32Event : IDisposable
    {
        private EventWaitHandle mEvent;

        /// <summary>Creates the named event, not set.</summary>
        public void Create(string name, bool manualReset)
        {
            if (mEvent != null)
                throw new InvalidOperationException("The event is already created.");
            mEvent = new EventWaitHandle(false, manualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset, name);
        }

        /// <summary>Opens the named event another process created.</summary>
        public void Open(string name)
        {
            if (mEvent != null)
                throw new InvalidOperationException("The event is already created.");
            mEvent = EventWaitHandle.OpenExisting(name);
        }

        /// <summary>Sets the event, releasing the process that waits on it.</summary>
        public void Set()
        {
            if (mEvent == null)
                throw new InvalidOperationException("The event has not been created.");
            mEvent.Set();
        }

        /// <summary>Waits up to the given milliseconds for the event to be set; true when it was.</summary>
        public bool Wait(int milliseconds)
        {
            if (mEvent == null)
                throw new InvalidOperationException("The event has not been created.");
            return mEvent.WaitOne(milliseconds);
        }

        public void Dispose()
        {
            mEvent?.Dispose();
            mEvent = null;
        }
    }
}
