/*
 * Declares lookups for the installed product set and for a product's application, product, test
 * and cache folders, by product name.
 */
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// The interface for the class that provides access to the Production Environment.
    /// </summary>
    public interface IProductEnvironment
    {
        ICollection<string> GetProducts();

        string GetApplicationPath();

        string GetProductPath(string productName, bool throwOnError = true);

        string GetProductTestPath(string productName);

        string GetCachePath(string productName);
    }
}
