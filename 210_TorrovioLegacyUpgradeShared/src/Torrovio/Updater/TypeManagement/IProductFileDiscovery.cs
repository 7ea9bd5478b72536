using System;
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Captures responsibilities of a component that provides information about
    /// the latest version of a product file.
    /// </summary>
    /// <remarks>
    /// Refer to classes implementing this interface:
    /// - ProductFileDiscovery
    /// </remarks>
    internal interface IProductFileDiscovery
    {
        /// <summary>
        /// Returns the latest version file.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="throwOnError">if set to <c>true</c> [throw on error].</param>
        /// <returns>The latest version of a file, or an emtpy string if not found.</returns>
        string GetLatestFile(string productName, string fileName, bool throwOnError = false);

        /// <summary>
        /// Gets the specified product files.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="version">The version.</param>
        /// <param name="throwOnError">if set to <c>true</c> [throw on error].</param>
        /// <returns>The path to the specified version of a file, or an emtpy string if the specified version was not found.</returns>
        string GetFile(string productName, string fileName, Version version, bool throwOnError = false);

        /// <summary>
        /// Gets the cached product paths.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        /// <param name="version">The version.</param>
        /// <returns></returns>
        IList<string> GetCachePaths(string productName, Version version = null);

        /// <summary>
        /// Gets the cached product versions.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        /// <param name="version">The version.</param>
        /// <returns>IList&lt;Version&gt;.</returns>
        IList<Version> GetCacheVersions(string productName, Version version = null);

        /// <summary>
        /// Gets the filtered cached product versions.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        /// <param name="version">The version.</param>
        /// <param name="subFolder">The name of a subfolder in the cache, e.g., tools or test.</param>
        /// <returns>The fully qualified path to the cached executables path.</returns>
        string GetCacheExecutablesPath(string productName, Version version, string subFolder);
    }
}
