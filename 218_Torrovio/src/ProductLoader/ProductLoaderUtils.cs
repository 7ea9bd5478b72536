using Torrovio.Updater.TypeManagement;

namespace Torrovio.ProductLoader
{
    /// <summary>
    /// The product names the loader treats apart.
    /// </summary>
    public static class ProductLoaderUtils
    {
        public const string PRODUCT_RUNTIME = Products.RUNTIME;
        public const string PRODUCT_RUNTIME2 = Products.RUNTIME2;
    }
}
