/*
 * Declares path lookups for the application and for each product's install, test and cache
 * folders; only GetProductPath takes throwOnError, which defaults to true.
 */
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    public interface IProductEnvironment
    {
        ICollection<string> GetProducts();
        string GetApplicationPath();
        string GetProductPath(string productName, bool throwOnError = true);
        string GetProductTestPath(string productName);
        string GetCachePath(string productName);
    }
}
