using System;

namespace Torrovio.Controls.Variables
{
    /// <summary>
    /// Carries the value a variable had and the value it now has.
    /// </summary>
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }
}
