using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Defines the interface for discovering file paths within the product cache.
    /// </summary>
    internal interface IProductFileDiscovery
    {
        /// <summary>
        /// Gets the path to the latest version of a file for the specified product.
        /// </summary>
        /// <param name="productName">The name of the product.</param>
        /// <param name="fileName">The name of the file to find.</param>
        /// <param name="throwOnError">When true, an exception is thrown if the file is not found.</param>
        /// <returns>The full path to the file; otherwise, <c>null</c> if not found.</returns>
        string? GetLatestFile(string productName, string fileName, bool throwOnError = false);
        
        /// <summary>
        /// Gets the path to a specific version of a file for the specified product.
        /// </summary>
        /// <param name="productName">The name of the product.</param>
        /// <param name="fileName">The name of the file to find.</param>
        /// <param name="version">The specific version to find.</param>
        /// <param name="throwOnError">When true, an exception is thrown if the file is not found.</param>
        /// <returns>The full path to the file; otherwise, <c>null</c> if not found.</returns>
        string GetFile(string productName, string fileName, System.Version version, bool throwOnError = false);
        
        /// <summary>
        /// Gets a collection of cache paths for the specified product.
        /// </summary>
        /// <param name="productName">The name of the product.</param>
        /// <param name="version">Optional specific version to filter by.</param>
        /// <returns>A collection of cache folder paths.</returns>
        IList<string> GetCachePaths(string productName, System.Version version = null);
        
        /// <summary>
        /// Gets the cache versions available for the specified product.
        /// </summary>
        /// <param name="productName">The name of the product.</param>
        /// <param name="version">Optional specific version to filter by.</param>
        /// <returns>A collection of available versions.</returns>
        IList<System.Version> GetCacheVersions(string productName, System.Version version = null);
        
        /// <summary>
        /// Gets the cache executables path for a specific product version and subfolder.
        /// </summary>
        /// <param name="productName">The name of the product.</param>
        /// <param name="version">The version to use in the path.</param>
        /// <param name="subFolder">The subfolder under Executables to use.</param>
        /// <remarks>Returned string is guaranteed to end with '\' character.</remarks>
        /// <returns>The full path to the cache executables folder.</returns>
        string GetCacheExecutablesPath(string productName, System.Version version, string subFolder);
    }
}
