/*
 * Finds product files by name, either the latest available or one at a given version, and lists a
 * product's cache locations. The two lookup methods return a path and throw only when throwOnError
 * is true. The cache methods can be narrowed by an optional version qualifier.
 * GetCacheExecutablesPath combines a product, a version and a subfolder into the path of the
 * executables folder inside the cache, which is a natural use for a version returned by
 * GetCacheVersions.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement;

/// <summary>
/// Interface defining services for discovering product files based on
/// various specifiers.
/// </summary>
internal interface IProductFileDiscovery
{
    /// <summary>
    /// Gets the highest valued file path for the specified product and file name.
    /// </summary>
    /// <param name="productName">Product name.</param>
    /// <param name="fileName">File name.</param>
    /// <param name="throwOnError">Throw if neither the product file or the native resource are found.</param>
    string GetLatestFile(string productName, string fileName, bool throwOnError = false);

    /// <summary>
    /// Gets the specified file path for the specified product for the specified
    /// file name. 
    /// </summary>
    /// <param name="productName">Product's name.</param>
    /// <param name="fileName">File name.</param>
    /// <param name="version">The version of product that contains the file.</param>
    /// <param name="throwOnError">Throw if the product file is not found.</param>
    /// <returns>The fully qualified assembly path.</returns>
    string GetFile(string productName, string fileName, Version version, bool throwOnError = false);

    /// <summary>
    /// Gets the list of cache file paths for the specified product.   
    /// </summary>
    /// <param name="productName">Product's name</param>
    /// <param name="version">Version qualifier to limit the paths based on a version string value</param>
    IList<string> GetCachePaths(string productName, Version version = null);
    /// <summary>
    /// Returns the versions found in the cache instead of paths, and takes the same optional
    /// version qualifier as GetCachePaths; when it is omitted, the qualifier is null.
    /// </summary>
    IList<Version> GetCacheVersions(string productName, Version version = null);

    /// <summary>
    /// Gets the path to the executables folder in the cache directory based on the specified product name, version and sub folder.
    /// </summary>
    /// <param name="productName">Product's name.</param>
    /// <param name="version">Version of product to distribute.</param>
    /// <param name="subFolder">The subfolder.</param>
    /// <returns>The product executables folder</returns>
    string GetCacheExecutablesPath(string productName, Version version, string subFolder);
}
