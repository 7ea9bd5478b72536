/*
 * Declares lookups over installed products: the list of names, a membership test, and the
 * installed and test version strings for a product.
 */
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// The interface for the class that resolves which product versions are installed
    /// </summary>
    public interface IInstalledProductsResolver
    {
        /// <summary>
        /// Gets the installed products.
        /// </summary>
        /// <param name="excludeProductName">Name of the exclude product.</param>
        /// <returns>A list of all installed products which is optionally filtered by not returning any versions of the requested <paramref name="excludeProductName"/>.</returns>
        ICollection<string> GetProducts(string excludeProductName = null);

        bool ContainsProduct(string productName);

        /// <summary>
        /// RuntimeLoader parses the Runtime result with the System.Version constructor, so that
        /// result must be in version format.
        /// </summary>
        string GetProductVersion(string productName);

        string GetProductTestVersion(string productName);
    }
}
