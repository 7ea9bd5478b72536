using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Provides information about the installed products.
    /// </summary>
    internal interface IInstalledProductsResolver
    {
        /// <summary>
        /// Retrieves the collection of installed products.
        /// </summary>
        /// <param name="excludeProductName">The name of a product that should be excluded</param>
        /// <returns><see cref="ICollection{String}"/> containing the results.</returns>
        ICollection<string> GetProducts(string excludeProductName = null);

        /// <summary>
        /// Checks whether a particular product exists
        /// </summary>
        /// <param name="productName">The name of the product to check</param>
        /// <returns><c>true</c> if the product exists; otherwise <c>false</c>.</returns>
        bool ContainsProduct(string productName);

        /// <summary>
        /// Gets the version for a particular installed Product.
        /// </summary>
        /// <param name="productName">The <see cref="Products"/> to return the version for.</param>
        /// <returns>The version of the Product as a <see cref="string"/>.</returns>
        string GetProductVersion(string productName);

        /// <summary>
        /// Gets the test version for a particular installed product.
        /// </summary>
        /// <param name="productName">The <see cref="Products"/> to return the version for.</param>
        /// <returns>The version of the Product as a <see cref="string"/>.</returns>
        string GetProductTestVersion(string productName);
    }
}
