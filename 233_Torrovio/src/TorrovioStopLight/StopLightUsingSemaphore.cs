/*
 * Provides the same stoplight contract with one named semaphore whose count is the number of free
 * slots. Each instance holds at most one slot, tracked by mEntered, so Enter and Exit must be
 * paired per instance.
 */
using System.Threading;

namespace Torrovio.TorrovioStopLight
{
    /// <summary>
    /// Useful for creation of a stoplight through which only certain number of threads can exist. 
    /// Any thread that wants to consume the resource protected by this stoplight has to enter the stoplight.
    /// </summary>
    public class StopLightUsingSemaphore : IStopLight
    {
        public static IStopLight Create(int allowed)
        {
            // Starts with all slots free. If a semaphore with this name already exists, it is
            // opened and its existing counts apply instead of allowed.
            var semaphore = new Semaphore(allowed, allowed, NAME);
            return new StopLightUsingSemaphore(semaphore);
        }

        public static IStopLight Open()
        {
            // Returns null when no semaphore of that name exists yet.
            return Semaphore.TryOpenExisting(NAME, out var semaphore) ? new StopLightUsingSemaphore(semaphore) : ((IStopLight)null);
        }

        public StopLightEnterStatus Enter()
        {
            if (mSemaphore == null)
            {
                return StopLightEnterStatus.NotSetUp;
            }
            if (mEntered)
            {
                return StopLightEnterStatus.AlreadyEntered;
            }
            // Takes one slot, waiting at most Timeout milliseconds; a false result leaves the
            // instance not entered.
            mEntered = mSemaphore.WaitOne(Timeout);
            if (!mEntered)
            {
                return StopLightEnterStatus.TimedOut;
            }
            return StopLightEnterStatus.Success;
        }
        
        public StopLightExitStatus Exit()
        {
            if (mSemaphore == null)
            {
                return StopLightExitStatus.NotSetUp;
            }
            if (!mEntered)
            {
                return StopLightExitStatus.NotEntered;
            }
            // Unlike a mutex, the semaphore may be released from a thread other than the one that
            // entered.
            mSemaphore.Release();
            mEntered = false;
            return StopLightExitStatus.Success;
        }

        public void Dispose()
        {
            if (mSemaphore == null)
            {
                return;
            }
            // A held slot is returned before the handle is closed so that the shared count doesn't
            // stay one short.
            if (mEntered)
            {
                mSemaphore.Release();
                mEntered = false;
            }
            mSemaphore.Dispose();
            mSemaphore = null;
        }

        /// <summary>
        /// The maximum amount of time that this operation can take.
        /// </summary>
        public int Timeout { get; set; } = System.Threading.Timeout.Infinite;

        #region Privates
        /// <summary>
        /// Private constructor
        /// </summary>
        private StopLightUsingSemaphore(Semaphore semaphore)
        {
            mSemaphore = semaphore;
        }

        private const string NAME = @"Global\TorrovioStopLightSemaphore";
        private Semaphore mSemaphore;
        private bool mEntered;
        #endregion
    }

}
