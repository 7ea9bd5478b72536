/*
 * Finds product files, either the latest copy or the copy for a given version, and lists cache
 * paths, cache versions and cache executable folders per product.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Updater.TypeManagement
{
    internal interface IProductFileDiscovery
    {
        /// <summary>
        /// When throwOnError is left at its default of false, a failed lookup does not throw, which
        /// is the opposite default to IProductEnvironment.GetProductPath.
        /// </summary>
        [SuppressMessage("Design", "GCop693:Specify the section against which the setting key is searched", Justification = "Code will be refactored in near future.")]
        [SuppressMessage("Design", "GCop503:Correct section", Justification = "Code will be refactored in near future.")]
        string GetLatestFile(string productName, string fileName, bool throwOnError = false);

        /// <summary>
        /// Performs the same lookup for an explicit version, and is likewise non-throwing by
        /// default.
        /// </summary>
        string GetFile(string productName, string fileName, Version version, bool throwOnError = false);

        /// <summary>
        /// The version argument is optional and defaults to null.
        /// </summary>
        [SuppressMessage("Design", "GCop693:Specify the section against which the setting key is searched", Justification = "Code will be refactored in near future.")]
        [SuppressMessage("Design", "GCop503:Correct section", Justification = "Code will be refactored in near future.")]
        IList<string> GetCachePaths(string productName, Version version = null);

        /// <summary>
        /// Takes the same product name and optional version as GetCachePaths, but returns Version
        /// values instead of paths.
        /// </summary>
        IList<Version> GetCacheVersions(string productName, Version version = null);

        /// <summary>
        /// Unlike the other cache methods, this one requires a version, together with a subfolder
        /// name.
        /// </summary>
        [SuppressMessage("Design", "GCop693:Specify the section against which the setting key is searched", Justification = "Code will be refactored in near future.")]
        [SuppressMessage("Design", "GCop503:Correct section", Justification = "Code will be refactored in near future.")]
        string GetCacheExecutablesPath(string productName, Version version, string subFolder);
    }
}
