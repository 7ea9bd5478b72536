/*
 * Event arguments that offer a parameter's new type to handlers, which can refuse the change by
 * setting the inherited Cancel flag.
 */
using System;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public class CancelParamTypeChangeArgs : System.ComponentModel.CancelEventArgs
    {
        public CancelParamTypeChangeArgs(Type newParamType, bool cancel)
            : base(cancel)
        {
            mNewParamType = newParamType;
            Cancel = cancel;
        }

        public Type NewParamType
        {
            get { return mNewParamType; }
        }
        private Type mNewParamType;
    }
}
