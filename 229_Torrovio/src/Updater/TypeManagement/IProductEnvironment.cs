using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Provides the way to discover products in local environment.
    /// </summary>
    internal interface IProductEnvironment
    {
        /// <summary>
        /// Gets the known products that are installed in the environment.
        /// </summary>
        /// <returns>A collection of known products.</returns>
        ICollection<string> GetProducts();

        /// <summary>
        /// Gets the path of the current application.
        /// </summary>
        /// <returns>
        /// The path of the application.
        /// </returns>
        string GetApplicationPath();

        /// <summary>
        /// Gets the installation path for a specified product.
        /// </summary>
        /// <param name="productName">The name of a product.</param>
        /// <param name="throwOnError">
        /// <c>true</c> to throw an exception if the put path is not found.
        /// </param>
        /// <returns>The path of the installed product.</returns>
        string GetProductPath(string productName, bool throwOnError = true);

        /// <summary>
        /// Gets the installation path for the test version of a specified product.
        /// </summary>
        /// <param name="productName">The name of a product.</param>
        /// <returns>The path of the installed product.</returns>
        string GetProductTestPath(string productName);

        /// <summary>
        /// Gets the cache path for a specified product.
        /// </summary>
        /// <param name="productName">The name of a product.</param>
        /// <returns>The cache path for a product.</returns>
        string GetCachePath(string productName);
    }
}
