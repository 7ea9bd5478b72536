/*
 * Event data holding one value, fixed by the constructor and read-only to handlers.
 */
using System;

namespace RaltaRix.Adapters
{
    public class ControlFocusEventArgs : EventArgs
    {
        public object Value{get; private set;}
        public ControlFocusEventArgs(object value)
        {
            Value = value;
        }
    }
}
