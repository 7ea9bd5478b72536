using System;
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>Provides information based on Product Files.</summary>
    internal interface IProductFileDiscovery
    {
        /// <summary>Gets the latest file.</summary>
        /// <param name="productName">Product to be resolved.</param>
        /// <param name="fileName">File to be found latest version of it.</param>
        /// <param name="throwOnError">shows if we should throw exception on error. default value is <c>false</c>.</param>
        /// <returns>File path of the latest file.</returns>
        string GetLatestFile(string productName, string fileName, bool throwOnError = false);

        /// <summary>Gets the file.</summary>
        /// <param name="productName">Product to be resolved.</param>
        /// <param name="fileName">File to be found latest version of it.</param>
        /// <param name="version">product version.</param>
        /// <param name="throwOnError">shows if we should throw exception on error. default value is <c>false</c>.</param>
        /// <returns>File path of the latest file.</returns>
        string GetFile(string productName, string fileName, Version version, bool throwOnError = false);

        /// <summary>Gets the cache paths.</summary>
        /// <param name="productName">Product that is resolved.</param>
        /// <param name="version">product version.</param>
        /// <returns>Directories of cached product binaries.</returns>
        IList<string> GetCachePaths(string productName, Version version = null);

        /// <summary>Gets the cache versions.</summary>
        /// <param name="productName">Product that is resolved.</param>
        /// <param name="version">product version.</param>
        /// <returns>List of product versions.</returns>
        IList<Version> GetCacheVersions(string productName, Version version = null);

        /// <summary>Gets the cache executables path.</summary>
        /// <param name="productName">Product that is resolved.</param>
        /// <param name="version">product version.</param>
        /// <param name="subFolder">product sub-folder.</param>
        /// <returns>Directory of product executables.</returns>
        string GetCacheExecutablesPath(string productName, Version version, string subFolder);
    }
}
