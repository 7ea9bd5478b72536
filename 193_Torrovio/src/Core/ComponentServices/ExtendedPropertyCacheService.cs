/*
 * Caches named values per component in memory, as a singleton in the runtime container. Each
 * component gets its own inner dictionary of property name to value. Both TryGetValue and SetValue
 * go through GetCompDictionary, which creates that inner dictionary on first use. Concurrent
 * dictionaries at both levels let several threads read and write at once. Dispose drops every
 * cached entry.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Core.ComponentServices
{
  /// <summary>
  /// Implementation of <see cref="IExtendedPropertyCacheService"/>.
  /// </summary>
  [Service(typeof(IExtendedPropertyCacheService), ServiceType.Singleton, SupportedContainers.Runtime)]
  public class ExtendedPropertyCacheService : IExtendedPropertyCacheService, IDisposable
  {
    #region IExtendedPropertyCacheService Members

    /// <summary>
    /// Implementation of <see cref="IExtendedPropertyCacheService.TryGetValue{T}"/>.
    /// </summary>
    /// <param name="comp">The component to get cached extended properties for.</param>
    /// <param name="propertyName">Name of the property.</param>
    /// <param name="value">The value. If no property cached, value is set to default(T) and false is returned.</param>
    /// <returns>True if the component has the property cached, false otherwise.</returns>
    public bool TryGetValue<T>(IComponent comp, string propertyName, out T value)
    {
      if (comp == null)
      {
        throw new ArgumentNullException("comp");
      }
      if (string.IsNullOrEmpty(propertyName))
      {
        throw new ArgumentNullException("propertyName");
      }

      var compDictionary = GetCompDictionary(comp);

      // A missing name is not an error: it reports false and gives default(T), for example 0 for
      // int or null for a reference type.
      if (!compDictionary.TryGetValue(propertyName, out var valueObj))
      {
        value = default(T);
        return false;
      }

      // The stored object is cast straight to T, so reading a value stored as a string with T set
      // to int throws InvalidCastException.
      value = (T)valueObj;
      return true;
    }

    /// <summary>
    /// Implementation of <see cref="IExtendedPropertyCacheService.SetValue"/>.
    /// </summary>
    /// <param name="comp">The component to set cached extended properties for.</param>
    /// <param name="propertyName">Name of the property.</param>
    /// <param name="value">The value to save in cache.</param>
    public void SetValue(IComponent comp, string propertyName, object value)
    {
      if (comp == null)
      {
        throw new ArgumentNullException("comp");
      }
      if (string.IsNullOrEmpty(propertyName))
      {
        throw new ArgumentNullException("propertyName");
      }

      var compDictionary = GetCompDictionary(comp);

      // Adds the value, or replaces the existing value if the property is already cached.
      compDictionary.AddOrUpdate(propertyName, value, (propName, oldValue) => value);
    }

    /// <summary>
    /// Dispose.
    /// </summary>
    public void Dispose()
    {
      // Clears the cache and releases the references to every component that was used as a key.
      if (mCompDictionaries != null)
      {
        mCompDictionaries.Clear();
        mCompDictionaries = null;
      }
    }

    #endregion

    #region Data Members

    // Dictionary keyed by IComponent. Strong references here. If designer unloads
    // component it will keep this alive, but there's no way for us to know when a component is released.
    // It's ok, since Dispose of this service will release everything.
    private ConcurrentDictionary<IComponent, ConcurrentDictionary<string, object>> mCompDictionaries = new ConcurrentDictionary<IComponent, ConcurrentDictionary<string, object>>();

    #endregion

    #region helper functions

    /// <summary>
    /// Components are keyed by their own equality, so two calls with the same component instance
    /// share one inner dictionary. The first call for a component stores a new empty dictionary.
    /// </summary>
    private ConcurrentDictionary<string, object> GetCompDictionary(IComponent comp)
    {
      return mCompDictionaries.GetOrAdd(comp, new ConcurrentDictionary<string, object>());
    }

    #endregion
  }
}
