/*
 * Declares queries over installed products: listing their names (optionally leaving one out),
 * checking whether one is present, and reading its version and test version as strings.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    public interface IInstalledProductsResolver
    {
        ICollection<string> GetProducts(string excludeProductName = null);
        bool ContainsProduct(string productName);

        string GetProductVersion(string productName);
        String GetProductTestVersion(string productName);
    }
}
