namespace Torrovio.Updater.TypeManagement
{
    using System.Collections.Generic;

    /// <summary>
    /// Defines the methods used to resolve the products installed on this machine.
    /// </summary>
    public interface IInstalledProductsResolver
    {
        /// <summary>
        /// Gets the names of the supported products installed on this machine.
        /// </summary>
        /// <returns>A collection containing the installed products.</returns>
        ICollection<string> GetProducts(string excludeProductName = null);

        /// <summary>
        /// Determines if the specified product is installed.
        /// </summary>
        bool ContainsProduct(string productName);

        /// <summary>
        /// Gets the version number of the specified product.
        /// </summary>
        string GetProductVersion(string productName);

        /// <summary>
        /// Gets the version number of the specified product's test bits or null if the bits are not installed.
        /// </summary>
        string GetProductTestVersion(string productName);
    }
}
