/*
 * Holds product name constants and an interface for locating the product, application, test and
 * cache paths; in GetProductPath, throwOnError defaults to true, unlike the file lookups in
 * IProductFileDiscovery.
 */
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    static class Products
    {
        public const string UPDATER = "Updater";
        public const string RUNTIME = "Runtime";
        public const string RUNTIME2 = "Runtime2";
        public const string RUNTIME3 = "Runtime3";
        public const string NATIVE_FOUNDATION = "NativeFoundation";
    }

    internal interface IProductEnvironment
    {
        ICollection<string> GetProducts();
        string GetApplicationPath();
        string GetProductPath(string productName, bool throwOnError = true);
        string GetProductTestPath(string productName);
        string GetCachePath(string productName);
    }
}
