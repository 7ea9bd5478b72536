using System;
using System.Collections.Generic;
using System.Threading;
using Torrovio.RaltaRix;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Runs actions once, after a delay.
    /// </summary>
    public interface ITimerService
    {
        void RunDelayedAction(Action action, int milliseconds);
    }

    /// <summary>
    /// Implementation of <see cref="ITimerService"/> over one-shot thread pool timers.
    /// </summary>
    [Service(typeof(ITimerService), ServiceType.Singleton, SupportedContainers.All)]
    public class TimerService : ITimerService
    {
        // the timers still waiting, held so that none is collected before it fires
        private readonly HashSet<Timer> mTimers = new HashSet<Timer>();

        /// <inheritdoc/>
        public void RunDelayedAction(Action action, int milliseconds)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (mTimers)
                {
                    mTimers.Remove(timer);
                }

                timer.Dispose();
                action();
            });

            lock (mTimers)
            {
                mTimers.Add(timer);
            }

            timer.Change(Math.Max(0, milliseconds), Timeout.Infinite);
        }
    }
}
