/*
 * Declares lookups of product files and cache folders by product name, optionally for a given
 * version, and the creation of a cache folder for executables.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Discover the location of product files.
    /// </summary>
    internal interface IProductFileDiscovery
    {
        /// <summary>
        /// throwOnError defaults to false for both file lookups, unlike
        /// IProductEnvironment.GetProductPath, where it defaults to true.
        /// </summary>
        string GetLatestFile(string productName, string fileName, bool throwOnError = false);
        string GetFile(string productName, string fileName, Version version, bool throwOnError = false);
        /// <summary>
        /// A null version, the default, is accepted by both cache queries.
        /// </summary>
        IList<string> GetCachePaths(string productName, Version version = null);
        IList<Version> GetCacheVersions(string productName, Version version = null);

        /// <summary>
        /// Gets a path to cached Foundation executables. Creates a folder if it does not exist.
        /// </summary>
        /// <param name="productName">
        /// The name of a product.
        /// </param>
        /// <param name="version">
        /// The version of the product.
        /// </param>
        /// <param name="subFolder">
        /// The optional sub-folder. Allows to cache binaries in multiple folders.
        /// </param>
        /// <returns>
        /// A path to cached Foundation executables.
        /// </returns>
        string GetCacheExecutablesPath(string productName, Version version, string subFolder);
    }
}
