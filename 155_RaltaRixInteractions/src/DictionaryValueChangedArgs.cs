using System;

namespace RaltaRix.Interactions
{
    /// <summary>
    /// Event data of a change of a value of the global dictionary: its name, the old and the new value.
    /// </summary>
    public class DictionaryValueChangedArgs : EventArgs
    {
        public string PropertyName { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }

        public DictionaryValueChangedArgs(string propertyName, object oldValue, object newValue)
        {
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
