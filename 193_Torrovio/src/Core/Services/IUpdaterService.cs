using System;
using System.Collections.Generic;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Reads the products the updater manages: which are installed, where, and which versions it holds in its cache.
    /// </summary>
    public interface IUpdaterService
    {
        /// <summary>
        /// Gets the names of the installed products.
        /// </summary>
        ICollection<string> GetProducts();

        /// <summary>
        /// Gets the install path of a product, or null when it is not installed.
        /// </summary>
        string GetProductPath(string productName);

        /// <summary>
        /// Gets the cache path of a product.
        /// </summary>
        string GetCachePath(string productName);

        /// <summary>
        /// Gets the versions the cache holds for a product, highest first.
        /// </summary>
        IList<Version> GetCacheVersions(string productName);
    }
}
