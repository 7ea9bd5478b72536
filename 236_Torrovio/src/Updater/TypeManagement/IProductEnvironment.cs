/*
 * Supplies the product names and the application, product, test and cache paths that product files
 * are resolved from.
 */
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    internal interface IProductEnvironment
    {
        /// <summary>
        /// Returns the product names as an <see cref="ICollection{T}"/>.
        /// </summary>
        ICollection<string> GetProducts();

        string GetApplicationPath();

        /// <summary>
        /// throwOnError defaults to true here, unlike the throwOnError parameters of
        /// IProductFileDiscovery, which default to false.
        /// </summary>
        string GetProductPath(string productName, bool throwOnError = true);

        string GetProductTestPath(string productName);

        string GetCachePath(string productName);
    }
}
