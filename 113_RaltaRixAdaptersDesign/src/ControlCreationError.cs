/*
 * Pairs a control with an error message in a read-only object whose ToString returns the message,
 * so its text form is the error.
 */
using System;

namespace RaltaRix.Adapters.Design
{
    public class ControlCreationError
    {
        private IControl mControl;
        private string mError;

        public ControlCreationError(IControl control, string error)
        {
            mControl = control;
            mError = error;
        }

        public IControl Control
        {
            get { return mControl; }
        }

        public String Error
        {
            get { return mError; }
        }

        public override string ToString()
        {
            return Error;
        }
    }
}
