/*
 * Declares lookups of a product's files, either the latest or one for a given version. It also
 * provides cache paths, cached versions and an executables path within a versioned cache
 * subfolder; file lookups default to not throwing.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    internal interface IProductFileDiscovery
    {
        string GetLatestFile(string productName, string fileName, bool throwOnError = false);
        string GetFile(string productName, string fileName, Version version, bool throwOnError = false);

        IList<string> GetCachePaths(string productName, Version version = null);
        IList<Version> GetCacheVersions(string productName, Version version = null);
        string GetCacheExecutablesPath(string productName, Version version, string subFolder);
    }
}
