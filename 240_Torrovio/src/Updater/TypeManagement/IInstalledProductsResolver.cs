/*
 * Declares queries over installed products: listing them with an optional exclusion, checking
 * presence, and reading a product's version or test version.
 */
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    internal interface IInstalledProductsResolver
    {
        ICollection<string> GetProducts(string excludeProductName = null);
        bool ContainsProduct(string productName);

        string GetProductVersion(string productName);
        string GetProductTestVersion(string productName);
    }
}
