using System;
using System.Linq;
using System.Reflection;
using Torrovio.Core.Models;

namespace Torrovio.Core.TypeManagement;

/// <summary>
/// Provides methods to retrieve custom attributes from types and members based on an attribute dictionary.
/// </summary>
public interface IAttributeDictionaryService
{
    /// <summary>
    /// Retrieves the custom attributes of a specified type that are defined in the attribute dictionary and any inherited attributes if inherit is true. 
    /// </summary>
    object[] GetCustomAttributes(Type type, bool inherit);

    /// <summary>
    /// Retrieves the custom attributes of a specified type that are defined in the attribute dictionary and are declared on the specified member and any inherited attributes if inherit is true.
    /// </summary>
    object[] GetCustomAttributes(MemberInfo member, Type type, bool inherit);
}
