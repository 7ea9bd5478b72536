/*
 * Lets at most a fixed number of holders across the machine be inside a guarded section at once,
 * using one named global mutex per slot, suffixed _0, _1 and so on. Create makes the slots with a
 * rule letting everyone modify and wait on them, while Open finds existing slots by trying
 * consecutive suffixes. Enter waits for whichever slot frees first and remembers it; Exit and
 * Dispose release that slot. Mutex ownership belongs to the thread, so Exit must run on the thread
 * that entered.
 */
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Torrovio.TorrovioStopLight
{
    /// <summary>
    /// Implementation of the StopLight interface that leverages the Mutex class (as such, it is best for locking resources that must be protected across a single machine).
    /// </summary>
    public class StopLightUsingMutex : IStopLight
    {
        private const string NAME = @"Global\TorrovioStopLightMutex";
        private Mutex[] mMutexes;
        private bool mEntered = false;
        private Mutex mMyMutex;

        /// <summary>
        /// Milliseconds passed to WaitAny; the default Infinite waits until a slot frees.
        /// </summary>
        public int Timeout { get; set; } = System.Threading.Timeout.Infinite;

        private StopLightUsingMutex(Mutex[] mutexes)
        {
            mMutexes = mutexes;
        }

        public static IStopLight Create(int allowed)
        {
            // The World SID rule lets processes under other accounts open and wait on the mutexes.
            MutexSecurity ms = new MutexSecurity();
            MutexAccessRule rule = new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.Modify | MutexRights.Synchronize,
                AccessControlType.Allow);

            ms.AddAccessRule(rule);

            // allowed = 3 gives slots _0, _1 and _2; slots that already exist are opened rather
            // than recreated, since createdNew is ignored.
            Mutex[] mutexes = new Mutex[allowed];
            for (int i = 0; i < mutexes.Length; i++)
            {
                mutexes[i] = new Mutex(initiallyOwned: false, name: $"{NAME}_{i}",
                    out bool createdNew,
                    ms);
            }

            return new StopLightUsingMutex(mutexes);
        }

        public static IStopLight Open()
        {
            int i = 0;
            List<Mutex> existing = new List<Mutex>();
            // Stops at the first missing suffix, so if _0 and _2 exist but _1 does not, only _0 is
            // opened.
            while (Mutex.TryOpenExisting($"{NAME}_{i}", out Mutex mutex))
            {
                i++;
                existing.Add(mutex);
            }

            if (existing.Count == 0)
                return null;

            return new StopLightUsingMutex(existing.ToArray());
        }

        public StopLightEnterStatus Enter()
        {
            if (mMutexes == null)
                return StopLightEnterStatus.NotSetUp;

            if (mEntered)
                return StopLightEnterStatus.AlreadyEntered;

            try
            {
                // WaitAny returns the index of the mutex it acquired, which picks the slot to
                // release later.
                int n = WaitHandle.WaitAny(mMutexes, this.Timeout);

                if (n == WaitHandle.WaitTimeout)
                    return StopLightEnterStatus.TimedOut;

                mEntered = true;
                mMyMutex = mMutexes[n];
                return StopLightEnterStatus.Success;
            }
            catch (AbandonedMutexException amex)
            {
                // An abandoned mutex, left by a holder that ended without releasing, is still
                // acquired by this thread, so it counts as a successful entry.
                mEntered = true;
                mMyMutex = amex.Mutex;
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
                return StopLightExitStatus.NotSetUp;

            if (!mEntered || mMyMutex == null)
                return StopLightExitStatus.NotEntered;

            mMyMutex.ReleaseMutex();
            mEntered = false;
            mMyMutex = null;
            return StopLightExitStatus.Success;
        }

        public void Dispose()
        {
            if (mMutexes == null)
                return;

            if (mEntered && mMyMutex != null)
            {
                mMyMutex.ReleaseMutex();
                mEntered = false;
                mMyMutex = null;
            }

            // Only this process's handles are closed; the named mutexes live on while other
            // processes hold them.
            for (int i = 0; i < mMutexes.Length; i++)
            {
                mMutexes[i].Dispose();
                mMutexes[i] = null;
            }

            mMutexes = null;
        }
    }
}
