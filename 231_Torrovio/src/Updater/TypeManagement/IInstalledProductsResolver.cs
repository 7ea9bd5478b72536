/*
 * Lists installed products, optionally leaving out one name, checks whether a product is present,
 * and returns version and test-version strings.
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
