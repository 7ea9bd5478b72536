/*
 * A resolver for a product and its dependent products. After the base class builds its Products
 * list, it marks the first entry as needing assembly resolution, and it leaves an empty list
 * unchanged.
 */
#region Using Directives

using System.Collections.Generic;

using Torrovio.Updater.TypeManagement;

#endregion

namespace Torrovio.Web.MessagingHost
{
    internal class BrowserExtensionProductAssemblyResolver : ProductAssemblyResolver
    {
        public BrowserExtensionProductAssemblyResolver(string productName, params string[] dependentProducts) : base(productName, dependentProducts)
        {
            IList<Product> products = Products;
            if (products.Count > 0)
                products[0].AssemblyResolutionRequired = true;
        }
    }
}
