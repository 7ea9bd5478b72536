/*
 * Holds one suspend request for SuspendManager: its title and interrogation flag, how long it has
 * waited to be shown, and an optional repeating resume timer. The manager subscribes to Resuming
 * and calls ShowingRequest when the request's form is shown. The holder calls Resume to end the
 * request, which raises Resuming so the manager removes it, and then cancels any timer set up with
 * NotifyResumeTimeout.
 */
namespace RaltaRix.Adapters.Design
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows.Forms;

    /// <summary>
    /// It will hold parameters for a single <see cref="SuspendManager"/> request that can
    /// be cancelled once it resumes normal operations
    /// </summary>
    internal class SuspendRequest : ISuspendResumer
    {
        #region Fields
        /// <summary>
        /// Runs from construction until ShowingRequest, so WaitingTime is how long the request
        /// waited to be shown; SuspendManager uses it to shorten the suspend delay for the next
        /// queued request.
        /// </summary>
        private readonly Stopwatch mWaitingTimer = new Stopwatch();
        private System.Timers.Timer mResumeTimer = null;
        #endregion

        /// <summary>
        /// Event for when request is notified that time to resume
        /// </summary>
        internal event EventHandler Resuming;

        #region Initialization/Finalization
        public SuspendRequest(SuspendManager suspendManager, String title, bool allowInterrogation)
        {
            this.AllowInterrogation = allowInterrogation;
            this.Title = title;
            this.IsShowing = false;
            mWaitingTimer.Start(); // stopped when IsShowing
        }
        #endregion

        /// <summary>
        /// <see cref="ISuspendResumer.IsShowing"/>
        /// </summary>
        public bool IsShowing { get; private set; }

        /// <summary>
        /// <see cref="ISuspendResumer.AllowInterrogation"/>
        /// </summary>
        public bool AllowInterrogation { get; private set; }

        /// <summary>
        /// It will contain the number of milliseconds this request has been waiting
        /// </summary>
        public long WaitingTime
        {
            get { return mWaitingTimer.ElapsedMilliseconds; }
        }

        /// <summary>
        /// <see cref="ISuspendResumer.Title"/>
        /// </summary>
        public String Title { get; private set; }

        /// <summary>
        /// It allows to notify from the request manager a Resume call
        /// </summary>
        public void Resume()
        {
            // Once the manager has handled the first Resume it unsubscribes, so a repeated Resume
            // raises nothing and only cancels the timer.
            if (this.Resuming != null)
            {
                this.Resuming(this, EventArgs.Empty);
            }

            // cancel any outstanding resume timer
            this.CancelResumeTimer();
        }

        /// <summary>
        /// It allows to set up a timeout to handle a resume notification
        /// </summary>
        /// <param name="timeout">Timeout notification value</param>
        /// <param name="timerElapsedCallback">Callback method for the timeout notification</param>
        public void NotifyResumeTimeout(double timeout, MethodInvoker timerElapsedCallback)
        {
            // The timeout is in milliseconds, and the timer's AutoReset defaults to true, so the
            // callback keeps firing every interval until Resume cancels it.
            mResumeTimer = new System.Timers.Timer(timeout);
            mResumeTimer.Elapsed += (source, e) =>
            {
                // Each Elapsed raise starts the callback as a separate task, so the Elapsed
                // handler returns without waiting for it.
                Task.Run(() => { timerElapsedCallback(); });
            };
            mResumeTimer.Enabled = true;
        }

        #region Private methods
        /// <summary>
        /// It cancel the resume timer
        /// </summary>
        private void CancelResumeTimer()
        {
            if (mResumeTimer != null)
            {
                // Disabling stops further Elapsed raises; dropping the reference makes a later
                // call do nothing.
                mResumeTimer.Enabled = false;
                mResumeTimer = null;
            }
        }
        #endregion

        /// <summary>
        /// It is called by the <see cref="SuspendManager"/> when <see cref="T:ISuspendResumer"/> is
        /// shown successfully. Only after this method is called can the request be considered fulfilled
        /// and removed.  Calling this method even if the request has already been fulfilled is allowed
        /// and will have no effect.
        /// </summary>
        public void ShowingRequest()
        {
            this.IsShowing = true;
            mWaitingTimer.Stop();
        }

        #region Overrides...
        /// <summary>
        /// <see cref="Object.ToString"/>
        /// </summary>
        public override string ToString()
        {
            // Quotes the title so trace messages in SuspendManager show request names clearly
            // delimited.
            return "'" + this.Title + "'";
        }
        #endregion
    }
}
