/*
 * Event data that carries the single fitting an event refers to, fixed when constructed.
 */
using System;

namespace RaltaRix.Automation
{
    public class FittingEventArgs : EventArgs
    {
        private BaseFitting mFitting;

        public FittingEventArgs(BaseFitting fitting)
        {
            this.mFitting = fitting;
        }

        public BaseFitting Fitting
        {
            get { return this.mFitting; }
        }
    }
}
