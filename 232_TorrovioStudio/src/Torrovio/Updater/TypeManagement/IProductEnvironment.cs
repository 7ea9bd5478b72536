using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Defines the interface for validating and resolving product environment paths.
    /// </summary>
    internal interface IProductEnvironment
    {
        /// <summary>
        /// Gets the collection of all available product names.
        /// </summary>
        /// <returns>A collection of product names.</returns>
        ICollection<string> GetProducts();
        
        /// <summary>
        /// Gets the application folder path.
        /// </summary>
        /// <returns>The full path to the application folder.</returns>
        string GetApplicationPath();
        
        /// <summary>
        /// Gets the local path of the specified product.
        /// </summary>
        /// <param name="productName">The name of the product.</param>
        /// <param name="throwOnError">When true, an exception is thrown if the path does not exist.</param>
        /// <remarks>Returned string is guaranteed to end with '\' character.</remarks>
        /// <returns>The full path to the product folder.</returns>
        string GetProductPath(string productName, bool throwOnError = true);
        
        /// <summary>
        /// Gets the test path of the specified product.
        /// </summary>
        /// <param name="productName">The name of the product.</param>
        /// <remarks>Returned string is guaranteed to end with '\' character.</remarks>
        /// <remarks>Test path is also part of the local path.</remarks>
        /// <returns>The full path to the product test folder.</returns>
        string GetProductTestPath(string productName);
        
        /// <summary>
        /// Gets the cache path of the specified product.
        /// </summary>
        /// <param name="productName">The name of the product.</param>
        /// <returns>The full path to the product cache folder.</returns>
        string GetCachePath(string productName);
    }
}
