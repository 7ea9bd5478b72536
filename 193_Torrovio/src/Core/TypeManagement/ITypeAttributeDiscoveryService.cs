using System;
using System.Collections.Generic;
using Torrovio.Shared;

namespace Torrovio.Core.TypeManagement;

/// <summary>
/// Provides functionality to discover types with specific attributes in assemblies located in specified directories.
/// </summary>
public interface ITypeAttributeDiscoveryService
{
    /// <summary>
    /// Gets the types with a specified attribute in assemblies located in the specified directory.
    /// </summary>
    IEnumerable<Type> GetAttributedTypes(string directory, string searchPattern, Type attributeType);

    /// <summary>
    /// Gets the types with a specified attribute in assemblies located in the specified directory.
    /// </summary>
    IEnumerable<Type> GetAttributedTypes(string directory, string searchPattern, Type attributeType, bool recursive);

    /// <summary>
    /// Gets the types with a specified attribute in assemblies located in the specified directory.
    /// </summary>
    IEnumerable<Type> GetAttributedTypes(string directory, string searchPattern, Type attributeType, bool recursive, bool inherit);
}
