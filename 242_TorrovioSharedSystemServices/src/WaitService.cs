/*
 * Wraps named operating-system synchronization objects and WaitHandle waits behind validated
 * calls. Named events are opened or created per call and disposed right after signaling or
 * waiting, so processes meet by name alone. Named mutexes created here are kept in a name-keyed
 * map until CloseMutex releases and disposes them; callers hold only an IMutexInformation carrying
 * the name. The WaitAny and WaitAll overloads turn sync events or handles into arrays and wait
 * with no timeout (-1) unless one is given; null or empty input throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

namespace Torrovio.Shared.System.Services
{
    [ExcludeFromCodeCoverage]
    public class WaitService : IWaitService
    {
        /// <summary>
        /// Never creates the event: if no handle with this name exists yet, the call does nothing
        /// and the signal is lost.
        /// </summary>
        public void SetNamedEvent(string eventName)
        {
            if (String.IsNullOrWhiteSpace(eventName))
            {
                throw new ArgumentNullException(nameof(eventName));
            }

            // We can signal the named event, but only after the process that owns it has created it
            if (EventWaitHandle.TryOpenExisting(eventName, out EventWaitHandle waitEvent))
            {
                waitEvent.Set();
            }
        }

        /// <summary>
        /// Creates the manual-reset event unsignaled if none exists yet, or opens the existing one,
        /// then blocks with no timeout until some process sets it, for example through
        /// SetNamedEvent.
        /// </summary>
        public void WaitForNamedEvent(string eventName)
        {
            if (String.IsNullOrWhiteSpace(eventName))
            {
                throw new ArgumentNullException(nameof(eventName));
            }

            using (var waitEvent = new EventWaitHandle(false, EventResetMode.ManualReset, eventName))
            {
                waitEvent.WaitOne();
            }
        }

        /// <summary>
        /// Returns false if timeout milliseconds pass without a signal; -1 waits forever.
        /// </summary>
        public bool WaitForNamedEvent(string eventName, int timeout)
        {
            if (String.IsNullOrWhiteSpace(eventName))
            {
                throw new ArgumentNullException(nameof(eventName));
            }

            using (var waitEvent = new EventWaitHandle(false, EventResetMode.ManualReset, eventName))
            {
                return waitEvent.WaitOne(timeout);
            }
        }

        /// <summary>
        /// Waits for whichever comes first, the named event or cancellationHandle, and reports
        /// through canceled which one it was.
        /// </summary>
        public void WaitForNamedEvent(string eventName, WaitHandle cancellationHandle, out bool canceled)
        {
            if (String.IsNullOrWhiteSpace(eventName))
            {
                throw new ArgumentNullException(nameof(eventName));
            }

            if (cancellationHandle == null)
            {
                throw new ArgumentNullException(nameof(cancellationHandle));
            }

            using (var waitEvent = new EventWaitHandle(false, EventResetMode.ManualReset, eventName))
            {
                // WaitAny returns the lowest index among signaled handles, so when both are
                // signaled the named event at index 0 wins and canceled is false.
                var index = WaitHandle.WaitAny(new WaitHandle[] { waitEvent, cancellationHandle });

                // If index is 1, we were waiting on signal from the cancellation event.
                // If the index is 0, we were waiting on signal from the wait event.
                canceled = index == SHUTDOWN_EVENT_INDEX;
            }
        }

        /// <summary>
        /// Unlike SetNamedEvent, this creates the event with initialState and mode when it does not
        /// exist, then signals it and returns Set's result.
        /// </summary>
        public bool SetEventWaitHandle(bool initialState, EventResetMode mode, string name)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            using (var waitEvent = new EventWaitHandle(initialState, mode, name))
            {
                return waitEvent.Set();
            }
        }

        /// <summary>
        /// createdNew is true when this call made the mutex and false when an existing one was
        /// opened; the Mutex is kept under its name so CloseMutex can find it from the returned
        /// info.
        /// </summary>
        public IMutexInformation CreateMutex(bool initiallyOwned, string name, out bool createdNew)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            mMutexByName[name] = new Mutex(initiallyOwned, name, out createdNew);
            return new MutexInformation(name);
        }

        public void CloseMutex(IMutexInformation mutexInfo)
        {
            if (mutexInfo == null)
            {
                throw new ArgumentNullException(nameof(mutexInfo));
            }

            if (String.IsNullOrWhiteSpace(mutexInfo.MutexName))
            {
                throw new ArgumentNullException(nameof(mutexInfo.MutexName));
            }

            // Only mutexes created through CreateMutex on this instance can be closed.
            if (!mMutexByName.ContainsKey(mutexInfo.MutexName))
            {
                throw new ArgumentException($"Mutex with name {mutexInfo.MutexName} not found.");
            }


            var mutex = mMutexByName[mutexInfo.MutexName];
            try
            {
                // ReleaseMutex throws ApplicationException when the current thread is not the
                // owner; catching it means the handle is still closed and the map entry removed
                // either way.
                mutex.ReleaseMutex();
            }
            catch (ApplicationException)
            {
                // The calling thread does not own the mutex, so there is nothing to release
            }
            mutex.Close();
            mutex.Dispose();
            mMutexByName.Remove(mutexInfo.MutexName);
        }

        /// <summary>
        /// Opening a mutex without taking ownership reports createdNew false when one with this
        /// name already exists; when none exists, one is created briefly and disposed on return.
        /// </summary>
        public bool MutexExists(string name)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            bool createdNeq;
            using (new Mutex(false, name, out createdNeq))
            {
                return !createdNeq;
            }
        }

        /// <summary>
        /// -1 means wait with no timeout.
        /// </summary>
        public int WaitAny(IEnumerable<ISyncEvent> syncEvents)
        {
            if (syncEvents == null || syncEvents.Count() == 0)
            {
                throw new ArgumentNullException(nameof(syncEvents));
            }

            return WaitAny(syncEvents, -1);
        }

        /// <summary>
        /// Returns the index of a signaled handle, in the order of syncEvents, or
        /// WaitHandle.WaitTimeout if timeout elapses; an empty sequence throws
        /// ArgumentNullException.
        /// </summary>
        public int WaitAny(IEnumerable<ISyncEvent> syncEvents, int timeout)
        {
            if (syncEvents == null || syncEvents.Count() == 0)
            {
                throw new ArgumentNullException(nameof(syncEvents));
            }

            var waitHandles = syncEvents.Select(e => e.WaitHandle).ToArray();
            return WaitHandle.WaitAny(waitHandles, timeout);
        }

        public int WaitAny(IEnumerable<WaitHandle> handles)
        {
            if (handles == null || handles.Count() == 0)
            {
                throw new ArgumentNullException(nameof(handles));
            }

            return WaitAny(handles, -1);
        }

        /// <summary>
        /// Handles are copied to an array in enumeration order, so the returned index refers to
        /// that order.
        /// </summary>
        public int WaitAny(IEnumerable<WaitHandle> handles, int timeout)
        {
            if (handles == null || handles.Count() == 0)
            {
                throw new ArgumentNullException(nameof(handles));
            }

            var waitHandles = handles.ToArray();
            return WaitHandle.WaitAny(waitHandles, timeout);
        }

        public bool WaitAll(IEnumerable<ISyncEvent> syncEvents)
        {
            if (syncEvents == null || syncEvents.Count() == 0)
            {
                throw new ArgumentNullException(nameof(syncEvents));
            }

            return WaitAll(syncEvents, -1);
        }

        /// <summary>
        /// Returns true once every handle is signaled, or false if timeout elapses first.
        /// </summary>
        public bool WaitAll(IEnumerable<ISyncEvent> syncEvents, int timeout)
        {
            if (syncEvents == null || syncEvents.Count() == 0)
            {
                throw new ArgumentNullException(nameof(syncEvents));
            }

            var waitHandles = syncEvents.Select(e => e.WaitHandle).ToArray();
            return WaitHandle.WaitAll(waitHandles, timeout);
        }

        public bool WaitAll(IEnumerable<WaitHandle> handles)
        {
            if (handles == null || handles.Count() == 0)
            {
                throw new ArgumentNullException(nameof(handles));
            }

            return WaitAll(handles, -1);
        }

        public bool WaitAll(IEnumerable<WaitHandle> handles, int timeout)
        {
            if (handles == null || handles.Count() == 0)
            {
                throw new ArgumentNullException(nameof(handles));
            }

            var waitHandles = handles.ToArray();
            return WaitHandle.WaitAll(waitHandles, timeout);
        }

        #region Private

        /// <summary>
        /// Position of cancellationHandle in the array passed to WaitAny by WaitForNamedEvent.
        /// </summary>
        private const int SHUTDOWN_EVENT_INDEX = 1;
        /// <summary>
        /// Mutexes created by CreateMutex, held here until CloseMutex disposes them and removes the
        /// entry.
        /// </summary>
        private readonly Dictionary<string, Mutex> mMutexByName = new Dictionary<string, Mutex>();

        #endregion
    }
}
