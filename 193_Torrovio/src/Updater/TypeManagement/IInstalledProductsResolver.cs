/*
 * Declares lookups over installed products: listing them with one name optionally left out,
 * checking whether a product exists, and reading its version or test version as a string.
 */
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement;

/// <summary>
/// Resolves installed products and their versions.
/// </summary>
internal interface IInstalledProductsResolver
{
    /// <summary>
    /// Lists the products whose existence has been verified by this instance.
    /// </summary>
    ICollection<string> GetProducts(string? excludeProductName = null);

    /// <summary>
    /// Returns a flag indicating whether or not the product exists.
    /// </summary>
    bool ContainsProduct(string productName);

    /// <summary>
    /// Gets the product version for the specified product.
    /// </summary>
    string GetProductVersion(string productName);

    /// <summary>
    /// Returns the test version as a string, like GetProductVersion.
    /// </summary>
    string GetProductTestVersion(string productName);
}
