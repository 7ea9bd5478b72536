/*
 * Limits how many holders across the machine may be inside a guarded section at once, using a
 * single named global semaphore whose count starts at the allowed number. Enter takes one count
 * and Exit or Dispose gives it back. Unlike a mutex, the count has no owning thread, so Exit may
 * run on any thread, but a holder that ends without releasing leaves its count taken.
 */
using System.Threading;

namespace Torrovio.TorrovioStopLight
{
    /// <summary>
    /// Implementation of the StopLight interface that leverages the Semaphore class.
    /// </summary>
    public class StopLightUsingSemaphore : IStopLight
    {
        private const string NAME = @"Global\TorrovioStopLightSemaphore";
        private Semaphore mSemaphore;
        private bool mEntered = false;

        public int Timeout { get; set; } = System.Threading.Timeout.Infinite;

        private StopLightUsingSemaphore(Semaphore semaphore)
        {
            mSemaphore = semaphore;
        }

        public static IStopLight Create(int allowed)
        {
            // If the named semaphore already exists, it is opened as is and the allowed value
            // passed here does not change its count.
            Semaphore semaphore = new Semaphore(allowed, allowed, NAME);
            return new StopLightUsingSemaphore(semaphore);
        }

        public static IStopLight Open()
        {
            if (!Semaphore.TryOpenExisting(NAME, out Semaphore semaphore))
                return null;

            return new StopLightUsingSemaphore(semaphore);
        }

        public StopLightEnterStatus Enter()
        {
            if (mSemaphore == null)
                return StopLightEnterStatus.NotSetUp;

            if (mEntered)
                return StopLightEnterStatus.AlreadyEntered;

            // A timed-out wait leaves mEntered false, so a later Enter may try again.
            mEntered = mSemaphore.WaitOne(this.Timeout);

            if (!mEntered)
                return StopLightEnterStatus.TimedOut;

            return StopLightEnterStatus.Success;
        }

        public StopLightExitStatus Exit()
        {
            if (mSemaphore == null)
                return StopLightExitStatus.NotSetUp;

            if (!mEntered)
                return StopLightExitStatus.NotEntered;

            mSemaphore.Release();
            mEntered = false;
            return StopLightExitStatus.Success;
        }

        public void Dispose()
        {
            if (mSemaphore == null)
                return;

            if (mEntered)
            {
                mSemaphore.Release();
                mEntered = false;
            }

            mSemaphore.Dispose();
            mSemaphore = null;
        }
    }
}
