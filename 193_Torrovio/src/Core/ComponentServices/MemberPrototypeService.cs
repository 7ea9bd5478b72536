/*
 * Finds the public instance property, method or event on a type that matches a prototype, one new
 * instance per request in every container. Each lookup selects candidates by the prototype's name,
 * then accepts one only if the prototype's Matches agrees. When nothing matches, it throws an
 * ApplicationException by default, or returns null when throwIfNotFound is false.
 */
using System;
using System.Linq;
using System.Reflection;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.CrossPlatform.Prototypes;
using Torrovio.RaltaRix;

namespace Torrovio.Core.ComponentServices
{
  [Service(typeof(IMemberPrototypeService), ServiceType.Transient, SupportedContainers.All)]
  public class MemberPrototypeService : IMemberPrototypeService
  {
    #region Public Methods

    public PropertyInfo GetMatchingProperty(Type type, PropertyPrototypeSlim prototype, bool throwIfNotFound = true)
    {
      if (type == null)
      {
        throw new ArgumentNullException(nameof(type));
      }

      if (prototype == null)
      {
        throw new ArgumentNullException(nameof(prototype));
      }

      var prop = type.GetProperty(prototype.Name, BindingFlags.Public | BindingFlags.Instance);

      // A property with the right name that fails Matches counts as not found, the same as a
      // missing name.
      if ((prop == null || !prototype.Matches(prop)) && throwIfNotFound)
      {
        throw new ApplicationException("Could not find property that matched prototype.");
      }

      // Matches runs again here, so the non-throwing path returns null for a name-only hit.
      return prop != null && prototype.Matches(prop) ? prop : null;
    }

    public MethodInfo GetMatchingMethod(Type type, MethodPrototypeSlim prototype, bool throwIfNotFound = true)
    {
      if (type == null)
      {
        throw new ArgumentNullException(nameof(type));
      }

      if (prototype == null)
      {
        throw new ArgumentNullException(nameof(prototype));
      }

      // Every public instance overload with the name is a candidate. The first one that matches,
      // in reflection order, is returned.
      var possibleMethods = type.GetMember(prototype.Name, MemberTypes.Method, BindingFlags.Public | BindingFlags.Instance).Cast<MethodInfo>();

      foreach (var method in possibleMethods)
      {
        if (prototype.Matches(method))
        {
          return method;
        }
      }

      if (throwIfNotFound)
      {
        throw new ApplicationException("Could not find method that matched prototype.");
      }

      return null;
    }

    public EventInfo GetMatchingEvent(Type type, EventPrototypeSlim prototype, bool throwIfNotFound = true)
    {
      if (type == null)
      {
        throw new ArgumentNullException(nameof(type));
      }

      if (prototype == null)
      {
        throw new ArgumentNullException(nameof(prototype));
      }

      // Events are looked up by name alone, so only one candidate is tested against the prototype.
      var ev = type.GetEvent(prototype.Name, BindingFlags.Public | BindingFlags.Instance);

      if ((ev == null || !prototype.Matches(ev)) && throwIfNotFound)
      {
        throw new ApplicationException("Could not find method that matched prototype.");
      }

      return ev != null && prototype.Matches(ev) ? ev : null;
    }
    #endregion
  }
}
