/*
 * Answers which products are installed, optionally excluding one by name, and reports each
 * product's version and test version as strings.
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
