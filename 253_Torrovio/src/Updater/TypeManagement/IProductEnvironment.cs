using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>Provides information based on Product Environment.</summary>
    internal interface IProductEnvironment
    {
        /// <summary>Gets the product names.</summary>
        /// <returns>List of product names.</returns>
        ICollection<string> GetProducts();

        /// <summary>Gets the directory of client that is using Torrovio application.</summary>
        /// <returns>Directory of the client setting as application path.</returns>
        string GetApplicationPath();

        /// <summary>Gets the product path.</summary>
        /// <param name="productName">Product that is resolved.</param>
        /// <param name="throwOnError">shows if we should throw exception on error. default value is <c>true</c>.</param>
        /// <returns>Directory of the product.</returns>
        string GetProductPath(string productName, bool throwOnError = true);

        /// <summary>Gets the product test path.</summary>
        /// <param name="productName">Product that is resolved.</param>
        /// <returns>Directory of the product for tests.</returns>
        string GetProductTestPath(string productName);

        /// <summary>Gets the cache path.</summary>
        /// <param name="productName">Product that is resolved.</param>
        /// <returns>Directory for the cache of the product.</returns>
        string GetCachePath(string productName);
    }
}
