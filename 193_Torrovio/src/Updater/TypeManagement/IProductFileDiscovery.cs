using System;
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement;

/// <summary>
/// Provides methods to locate and resolve product specific files within the product cache.
/// </summary>
internal interface IProductFileDiscovery
{
    /// <summary>
    /// Gets the full path to the latest file within the specified product's cache.
    /// </summary>
    string GetLatestFile(string productName, string fileName, bool throwOnError = false);

    /// <summary>
    /// Gets the full path to the file at the specified version within the specified product's cache.
    /// </summary>
    string GetFile(string productName, string fileName, Version version, bool throwOnError = false);

    /// <summary>
    /// Gets an ordered list of cached paths for the specified product.
    /// </summary>
    IList<string> GetCachePaths(string productName, Version? version = null);

    /// <summary>
    /// Gets an ordered list of versions for the specified product.
    /// </summary>
    IList<Version> GetCacheVersions(string productName, Version? version = null);

    /// <summary>
    /// Gets the executables path of the specified product.
    /// </summary>
    string GetCacheExecutablesPath(string productName, Version version, string subFolder);
}
