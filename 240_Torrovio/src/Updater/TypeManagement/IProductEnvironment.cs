/*
 * Declares lookups of product names and of application, product, product test and cache paths;
 * GetProductPath can be told not to throw.
 */
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    internal interface IProductEnvironment
    {
        ICollection<string> GetProducts();
        string GetApplicationPath();

        string GetProductPath(string productName, bool throwOnError = true);
        string GetProductTestPath(string productName);
        string GetCachePath(string productName);
    }
}
