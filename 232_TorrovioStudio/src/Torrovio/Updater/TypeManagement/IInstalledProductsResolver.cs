using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Defines the interface for resolving information about installed products.
    /// </summary>
    internal interface IInstalledProductsResolver
    {
        /// <summary>
        /// Gets the collection of installed product names, optionally excluding one.
        /// </summary>
        /// <param name="excludeProductName">The product name to exclude from the results.</param>
        /// <returns>A collection of installed product names.</returns>
        ICollection<string> GetProducts(string excludeProductName = null);
        
        /// <summary>
        /// Determines whether the specified product is installed.
        /// </summary>
        /// <param name="productName">The name of the product to check.</param>
        /// <returns><c>true</c> if the product is installed; otherwise, <c>false</c>.</returns>
        bool ContainsProduct(string productName);
        
        /// <summary>
        /// Gets the version of the specified product.
        /// </summary>
        /// <param name="productName">The name of the product.</param>
        /// <returns>The product version; otherwise, <c>null</c> if unable to determine.</returns>
        string? GetProductVersion(string productName);
        
        /// <summary>
        /// Gets the test version of the specified product.
        /// </summary>
        /// <param name="productName">The name of the product.</param>
        /// <returns>The test version; otherwise, <c>null</c> if unable to determine.</returns>
        string GetProductTestVersion(string productName);
    }
}
