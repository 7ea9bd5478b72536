using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>Interface for resolving products that are installed.</summary>
    internal interface IInstalledProductsResolver
    {
        /// <summary>Provides method for getting all installed product names.</summary>
        /// <param name="excludeProductName">Product to be excluded from collection result of installed products.</param>
        /// <returns>Names of installed products.</returns>
        ICollection<string> GetProducts(string excludeProductName = null);

        /// <summary>Provides method for if a product is installed with the supplied name.</summary>
        /// <param name="productName">Product to be checked for installation.</param>
        /// <returns>Is product installed, boolean value as result.</returns>
        bool ContainsProduct(string productName);

        /// <summary>Gets product version, version number represented as string.</summary>
        /// <param name="productName">Product that is resolved.</param>
        /// <returns>Version of a product.</returns>
        string GetProductVersion(string productName);

        /// <summary>Gets the product test version.</summary>
        /// <param name="productName">Product to be resolved.</param>
        /// <returns>The product test version.</returns>
        string GetProductTestVersion(string productName);
    }
}
