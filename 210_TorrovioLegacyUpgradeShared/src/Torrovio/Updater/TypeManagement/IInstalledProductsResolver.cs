using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Captures responsibilities of a component that categorizes
    /// installed product names.
    /// </summary>
    /// <remarks>
    ///     Related Types:
    ///     - SimpleInstalledProductsResolver
    /// </remarks>
    internal interface IInstalledProductsResolver
    {
        /// <summary>
        /// Gets the collection of installed product names.
        /// </summary>
        /// <param name="excludeProductName">The optional product name to exclude from the list.</param>
        /// <returns>A collection of installed product names.</returns>
        ICollection<string> GetProducts(string excludeProductName = null);

        /// <summary>
        /// Determines if the specified product name is installed.
        /// </summary>
        /// <param name="productName">The product name to be matched from the collection of installed products.</param>
        /// <returns>True if the product is installed; otherwise, false.</returns>
        bool ContainsProduct(string productName);

        /// <summary>
        /// Returns the version folder of the product that is to be used by the innovation studio.
        /// This could be the same as the one that the innovation studio ships with or could be a minor update
        /// to it included with a patch.
        /// </summary>
        string GetProductVersion(string productName);

        /// <summary>
        /// Returns the latest  version test folder of the product that is to be used by the innovation studio.
        /// This folder contains the files used to execute tests for a corresponding version of the product.
        /// </summary>
        string GetProductTestVersion(string productName);
    }
}
