/*
 * Declares a shared name-to-value store with typed and untyped reads, writes, and a change event.
 */
using System;

namespace RaltaRix.Interactions
{
    public interface IGlobalDictionaryService
    {
        event EventHandler<DictionaryValueChangedArgs> ValueChanged;

        T GetValue<T>(string propertyName);

        object GetValue(string propertyName);

        void SetValue(string propertyName, object newValue);
    }
}
