using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement;

/// <summary>
/// Interface defining utility methods for analyzing and inspecting installed
/// products.
/// </summary>
internal interface IInstalledProductsResolver
{
    /// <summary>
    /// Gets the list of installed products optionally skipping the product provided, if any.
    /// </summary>
    /// <returns>The list of installed product names, skipping the product provided in the parameter.</returns>
    ICollection<string> GetProducts(string excludeProductName = null);

    /// <summary>
    /// Whether the specified product is among installed products.
    /// </summary>
    /// <param name="productName">The product name.</param>
    /// <returns><see langword="true"/> if the specified product is installed, otherwise <see langword="false"/>.</returns>
    bool ContainsProduct(string productName);

    /// <summary>
    /// Gets the version of the specified installed product.
    /// </summary>
    /// <param name="productName">Product's name.</param>
    /// <returns>The product's version string.</returns>
    string GetProductVersion(string productName);

    /// <summary>
    /// Gets the test version of the specified installed product.
    /// </summary>
    /// <param name="productName">Product's name.</param>
    /// <returns>The product's test version string.</returns>
    string GetProductTestVersion(string productName);
}
