/*
 * Resolves assemblies for a product and its dependent products through the ProductAssemblyResolver
 * base, and marks the first product, when one exists, as needing assembly resolution.
 */
using System.Linq;

using Torrovio.Updater.TypeManagement;

namespace RaltaRix.Translators.Web.MessagingHost
{
    class BrowserExtensionProductAssemblyResolver : ProductAssemblyResolver
    {
        public BrowserExtensionProductAssemblyResolver(string productName, string[] subFolders, AssemblyResolverFlag flags, params string[] dependentProducts)
            : base(productName, subFolders, flags, dependentProducts)
        {
            // only the first product can come from another location
            var products = this.Products;
            // Guards the index access; with no products nothing is marked.
            if (products.Count > 0)
            {
                products[0].AssemblyResolutionRequired = true;
            }
        }
    }
}
