using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Defines capabilities that describe the product environment.
    /// </summary>
    /// <remarks>
    /// Refer to classes implementing this interface:
    /// - ProductEnvironment
    /// </remarks>
    internal interface IProductEnvironment
    {
        /// <summary>
        /// Gets the products.
        /// </summary>
        /// <returns></returns>
        ICollection<string> GetProducts();

        /// <summary>
        /// Determines the path to the executing product.
        /// </summary>
        /// <returns></returns>
        string GetApplicationPath();

        /// <summary>
        /// Gets the installed product path.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        /// <param name="throwOnError">if set to <c>true</c> [throw on error].</param>
        /// <returns></returns>
        string GetProductPath(string productName, bool throwOnError = true);

        /// <summary>
        /// Returns the product version test path for the specified product name. This is important for the HIL tests since any publicly shared file, e.g., TestServiceAgentV2.dll, needs to be version-aware.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <returns>Returns the product version test path for the specified product.</returns>
        string GetProductTestPath(string productName);

        /// <summary>
        /// Gets the cached product path for the specified product.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        /// <returns>string.</returns>
        string GetCachePath(string productName);
    }
}
