/*
 * Queries which products are installed and their versions; AgileDesktopController calls
 * ContainsProduct with AgileDesktop3 to decide whether Agile Desktop is available.
 */
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// The controller creates InstalledProductsResolver as its implementation, through a virtual
    /// factory that a derived controller can override.
    /// </summary>
    internal interface IInstalledProductsResolver
    {
        /// <summary>
        /// Returns the installed products collection.
        /// </summary>
        /// <param name="excludeProductName">Optional. An installed product to exclude from the result.</param>
        ICollection<string> GetProducts(string excludeProductName = null);

        /// <summary>
        /// Indicates if a product is installed for the specified product name.
        /// </summary>
        /// <param name="productName">The product to check if it exists in the installed products collection.</param>
        bool ContainsProduct(string productName);

        /// <summary>
        /// Returns the product version for a specified product.
        /// </summary>
        /// <param name="productName">Product value from <see cref="Products"/> (e.g. "Updater", "Runtime")</param>
        string GetProductVersion(string productName);

        /// <summary>
        /// Returns the product version for test products (e.g. Runtime, NativeFoundation).
        /// </summary>
        /// <param name="productName">The type of product to get this information for.</param>
        string GetProductTestVersion(string productName);
    }
}
