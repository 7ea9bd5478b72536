/*
 * Declares lookups of a product's files, either the latest or one for a given version, and of its
 * cache paths, cache versions and cache executables folder.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    internal interface IProductFileDiscovery
    {
        /// <summary>
        /// File lookups default to throwOnError false, unlike IProductEnvironment.GetProductPath.
        /// </summary>
        string GetLatestFile(string productName, string fileName, bool throwOnError = false);
        string GetFile(string productName, string fileName, Version version, bool throwOnError = false);
        IList<string> GetCachePaths(string productName, Version version = null);
        IList<Version> GetCacheVersions(string productName, Version version = null);
        string GetCacheExecutablesPath(string productName, Version version, string subFolder);
    }
}
