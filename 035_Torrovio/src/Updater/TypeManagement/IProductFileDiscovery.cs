using System;
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Defines the methods used to find the latest or a specific version of a file that has been deployed with a
    /// version-named folder structure named Torrovio\Setup\ProductName\Version\ExecutablesSubFolderName
    /// </summary>
    public interface IProductFileDiscovery
    {
        /// <summary>
        /// Gets the latest version of the specified file reference or null of the file is not found.
        /// </summary>
        string GetLatestFile(string productName, string fileName, bool throwOnError = false);

        /// <summary>
        /// Gets the specified version of the specified file reference or null if the file is not found.
        /// </summary>
        string GetFile(string productName, string fileName, Version version, bool throwOnError = false);

        /// <summary>
        /// Gets list of all versions of the specified file reference installed on this computer or an empty collection if the file is not found.
        /// </summary>
        IList<string> GetCachePaths(string productName, Version version = null);

        /// <summary>
        /// Gets list of all versions of the specified file reference installed on this computer or an empty collection if the file is not found.
        /// </summary>
        IList<Version> GetCacheVersions(string productName, Version version = null);

        /// <summary>
        /// Gets the path for the supplied executable sub-folder path and version.
        /// </summary>
        string GetCacheExecutablesPath(string productName, Version version, string subFolder);
    }
}
