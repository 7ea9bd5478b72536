/*
 * Carries the control involved in a match notification to its handlers. The constructor rejects
 * null with ArgumentNullException, and the get-only property keeps the control fixed, so Control
 * is never null.
 */
using System;

namespace RaltaRix.Adapters
{
    //-------------------------------------------------------
    /// <summary>
    /// Arguments for the match notification event.
    /// </summary>
    public class MatchNotificationEventArgs : EventArgs
    {
        //-------------------------------------------------------
        /// <summary>
        /// Initializes new instance of <see cref="MatchNotificationEventArgs"/> class.
        /// </summary>
        /// <param name="control"><see cref="ControlBase"/> instance.</param>
        public MatchNotificationEventArgs(ControlBase control)
        {
            if (control == null)
                throw new ArgumentNullException(nameof(control));

            Control = control;
        }

        /// <summary>
        /// Returns the control.
        /// </summary>
        public ControlBase Control { get; }
    }
}
