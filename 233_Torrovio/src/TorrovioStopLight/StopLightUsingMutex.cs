/*
 * Limits how many holders at a time, across processes, may use a shared resource, using a set of
 * numbered named mutexes that each act as one slot. Create makes the slots for a given count, and
 * Open attaches to slots that another party already created. Holders then call Enter and Exit in
 * pairs, and Dispose releases a held slot and closes every handle.
 */
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Torrovio.TorrovioStopLight
{
    /// <summary>
    /// Useful for creation of a stoplight through which only certain number of threads can exist. 
    /// Any thread that wants to consume the resource protected by this stoplight has to enter the stoplight.
    /// </summary>
    public class StopLightUsingMutex : IStopLight
    {
        public static IStopLight Create(int allowed)
        {
            var mutexSecurity = new MutexSecurity();
            // Grants every account modify and synchronize rights so that processes running under
            // other identities can open and wait on the mutexes.
            var mutexAccessRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Allow);
            mutexSecurity.AddAccessRule(mutexAccessRule);

            var mutexes = new Mutex[allowed];

            for (var idx = 0; idx < mutexes.Length; idx++)
            {
                // Names run from the base name with suffix _0 up to allowed minus one. If a mutex
                // of that name already exists, it is opened instead and the created flag is
                // discarded.
                mutexes[idx] = new Mutex(false, string.Format("{0}_{1}", NAME, idx), out _, mutexSecurity);
            }
            
            return new StopLightUsingMutex(mutexes);
        }

        public static IStopLight Open()
        {
            var index = 0;
            var mutexes = new List<Mutex>();
            while (true)
            {
                // Probes consecutive indices and stops at the first missing name, so slots after a
                // gap are never found.
                if (!Mutex.TryOpenExisting(string.Format("{0}_{1}", NAME, index), out var mutex))
                {
                    break;
                }
                ++index;
                mutexes.Add(mutex);
            }

            if (mutexes.Count == 0)
            {
                // Null, not an empty stoplight, signals that no slot exists yet.
                return null;
            }
            return new StopLightUsingMutex(mutexes.ToArray());
        }

        public StopLightEnterStatus Enter()
        {
            if (mMutexes == null)
            {
                return StopLightEnterStatus.NotSetUp;
            }
            if (mEntered)
            {
                return StopLightEnterStatus.AlreadyEntered;
            }
            try
            {
                // Waits until any slot is free and returns the index of the one acquired. WaitAny
                // accepts at most 64 handles, so larger sets end up as Failure.
                var waitAnyReturn = WaitHandle.WaitAny(mMutexes, Timeout);
                if (waitAnyReturn == WaitHandle.WaitTimeout)
                {
                    return StopLightEnterStatus.TimedOut;
                }
                mEntered = true;
                mMyMutex = mMutexes[waitAnyReturn];
                return StopLightEnterStatus.Success;
            }
            catch (AbandonedMutexException e)
            {
                // An abandoned mutex belonged to a holder that ended without releasing it. This
                // thread now owns it, so it counts as a normal entry.
                mEntered = true;
                mMyMutex = e.Mutex;
                return StopLightEnterStatus.Success;
            }
            catch 
            {
                return StopLightEnterStatus.Failure;
            }
        }

        public StopLightExitStatus Exit()
        {
            if (mMutexes == null)
            {
                return StopLightExitStatus.NotSetUp;
            }
            if (!mEntered || mMyMutex == null) 
            {
                return StopLightExitStatus.NotEntered;
            }
            // Mutex ownership is tied to the thread, so Exit must run on the thread that called
            // Enter.
            mMyMutex.ReleaseMutex();
            mEntered = false;
            mMyMutex = null;
            return StopLightExitStatus.Success;
        }

        public void Dispose()
        {
            if (mMutexes == null)
            {
                return;
            }
            if (mEntered && mMyMutex != null)
            {
                mMyMutex.ReleaseMutex();
                mEntered = false;
                mMyMutex = null;
            }
            // Clearing the array makes later Enter and Exit calls return NotSetUp.
            for (var i = 0; i < mMutexes.Length; i++)
            {
                mMutexes[i].Dispose();
                mMutexes[i] = null;
            }
            mMutexes = null;
        }

        /// <summary>
        /// The maximum amount of time that this operation can take.
        /// </summary>
        public int Timeout { get; set; } = System.Threading.Timeout.Infinite;
        #region Privates
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mutexes"></param>
        private StopLightUsingMutex(Mutex[] mutexes)
        {
            mMutexes = mutexes;
        }

        private const string NAME = @"Global\TorrovioStopLightMutex";

        private Mutex[] mMutexes;
        private bool mEntered;
        private Mutex mMyMutex;
        #endregion
    }
}
