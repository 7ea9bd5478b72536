/*
 * Gives the product list, the application path, and each product's install, test and cache paths;
 * GetProductPath throws on error by default.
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
