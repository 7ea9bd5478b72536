/*
 * Disposable name/value settings store with existence checks, get, set and delete by name, plus
 * Clear and Flush.
 */
using System;

namespace RaltaRix.Services
{
    public interface IRegistrySettingsService : IDisposable
    {
        void Flush();
        void Clear();
        bool ValueExists(string name);
        object GetValue(string name);
        void SetValue(string name, object value);
        void DeleteValue(string name);
    }
}
