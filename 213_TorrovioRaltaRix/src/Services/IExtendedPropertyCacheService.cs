/*
 * Declares a disposable cache of values keyed by component and property name, with reads going
 * through TryGetValue.
 */
using System;
using System.ComponentModel;

namespace Torrovio.RaltaRix.Services
{
    public interface IExtendedPropertyCacheService : IDisposable
    {
        bool TryGetValue<T>( IComponent comp, string propertyName, out T value);
        void SetValue(IComponent comp, string propertyName, object value);
    }
}
