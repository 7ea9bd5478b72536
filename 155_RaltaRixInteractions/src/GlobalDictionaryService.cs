using System;
using System.Collections.Generic;
using RaltaRix.ComponentModel;
using Torrovio.RaltaRix;

namespace RaltaRix.Interactions
{
    /// <summary>
    /// The global values shared by the interactions of a runtime container; a change of a value raises ValueChanged.
    /// </summary>
    [Service(typeof(IGlobalDictionaryService), ServiceType.PersistentSinglePerContainer, SupportedContainers.Runtime)]
    public class GlobalDictionaryService : IGlobalDictionaryService
    {
        private readonly Dictionary<string, object> mValueFromName = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public event EventHandler<DictionaryValueChangedArgs> ValueChanged;

        public T GetValue<T>(string propertyName)
        {
            return ConvertHelper.Convert<T>(GetValue(propertyName));
        }

        public object GetValue(string propertyName)
        {
            lock (mValueFromName)
            {
                return mValueFromName.TryGetValue(propertyName, out object value) ? value : null;
            }
        }

        public void SetValue(string propertyName, object newValue)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }

            object oldValue;
            lock (mValueFromName)
            {
                mValueFromName.TryGetValue(propertyName, out oldValue);
                mValueFromName[propertyName] = newValue;
            }

            if (!Equals(oldValue, newValue))
            {
                ValueChanged?.Invoke(this, new DictionaryValueChangedArgs(propertyName, oldValue, newValue));
            }
        }
    }
}
