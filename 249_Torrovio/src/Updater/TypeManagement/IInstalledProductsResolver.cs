/*
 * Lists installed products, optionally excluding one name, checks whether a product exists, and
 * reads its version or test version.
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
