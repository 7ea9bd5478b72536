/*
 * Contract for named events and mutexes, and for waiting on sync events or raw wait handles,
 * singly or in sets, with optional timeouts.
 */
using System.Collections.Generic;
using System.Threading;

namespace Torrovio.Shared
{
    public interface IWaitService
    {
        void SetNamedEvent(string eventName);

        void WaitForNamedEvent(string eventName);
        bool WaitForNamedEvent(string eventName, int timeout);
        /// <summary>
        /// This overload also takes a cancellation handle, and reports through the canceled out
        /// flag.
        /// </summary>
        void WaitForNamedEvent(string eventName, WaitHandle cancellationHandle, out bool canceled);

        bool SetEventWaitHandle(bool initialState, EventResetMode mode, string name);

        /// <summary>
        /// createdNew reports whether this call made the mutex. The returned IMutexInformation is
        /// the value that CloseMutex later takes.
        /// </summary>
        IMutexInformation CreateMutex(bool initiallyOwned, string name, out bool createdNew);
        void CloseMutex(IMutexInformation mutexInfo);
        bool MutexExists(string name);

        /// <summary>
        /// For both sync events and wait handles, WaitAny returns an int and WaitAll returns a
        /// bool.
        /// </summary>
        int WaitAny(IEnumerable<ISyncEvent> syncEvents);
        int WaitAny(IEnumerable<ISyncEvent> syncEvents, int timeout);

        int WaitAny(IEnumerable<WaitHandle> handles);
        int WaitAny(IEnumerable<WaitHandle> handles, int timeout);

        bool WaitAll(IEnumerable<ISyncEvent> syncEvents);
        bool WaitAll(IEnumerable<ISyncEvent> syncEvents, int timeout);

        bool WaitAll(IEnumerable<WaitHandle> handles);
        bool WaitAll(IEnumerable<WaitHandle> handles, int timeout);
    }
}
