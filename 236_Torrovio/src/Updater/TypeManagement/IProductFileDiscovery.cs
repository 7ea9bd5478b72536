/*
 * Locates product files by version: the newest copy of a file, a copy from a given version, the
 * directories and versions found under a product's cache path, and an executables folder inside
 * one cached version. Versions are System.Version values, and the file lookups throw on a missing
 * file only when asked to.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    internal interface IProductFileDiscovery
    {
        /// <summary>
        /// Returns the full path of the latest version of the specified file.
        /// </summary>
        /// <param name="productName">Required, the product to get the latest file for.</param>
        /// <param name="fileName">Required, the file to get the latest version for.</param>
        /// <param name="throwOnError">
        /// Indicates whether an exception should be thrown if the file is not found. Default is <c>false</c>.
        /// </param>
        /// <returns>The file full path.</returns>
        string GetLatestFile(string productName, string fileName, bool throwOnError = false);

        /// <summary>
        /// Returns the full path of the specified file.
        /// </summary>
        /// <param name="productName">Required, the product to get the file for.</param>
        /// <param name="fileName">Required, the file to get.</param>
        /// <param name="version">The version to get the file from.</param>
        /// <param name="throwOnError">
        /// Indicates whether an exception should be thrown if the file is not found. Default is <c>false</c>.
        /// </param>
        /// <returns>The file full path.</returns>
        string GetFile(string productName, string fileName, Version version, bool throwOnError = false);

        /// <summary>
        /// Returns the cache product paths as a collection of <see cref="string"/>.
        /// </summary>
        IList<string> GetCachePaths(string productName, Version version = null);

        /// <summary>
        /// Returns the versions in the product cache directory (<see cref="IProductEnvironment.GetCachePath"/>).
        /// </summary>
        IList<Version> GetCacheVersions(string productName, Version version = null);

        /// <summary>
        /// Returns the executables path for a specific version and sub-folder in the specified product cache directory
        /// (<see cref="IProductEnvironment.GetCachePath"/>).
        /// </summary>
        string GetCacheExecutablesPath(string productName, Version version, string subFolder);
    }
}
