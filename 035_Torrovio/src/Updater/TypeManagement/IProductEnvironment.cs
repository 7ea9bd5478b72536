namespace Torrovio.Updater.TypeManagement
{
    using System.Collections.Generic;

    /// <summary>
    /// Defines the methods used to retrieve environment specific information.
    /// </summary>
    public interface IProductEnvironment
    {
        /// <summary>
        /// Gets a list of supported products.
        /// </summary>
        ICollection<string> GetProducts();

        /// <summary>
        /// Gets the path of this application.
        /// </summary>
        /// <returns>The application path.</returns>
        string GetApplicationPath();

        /// <summary>
        /// Gets the installed production path for the specified product.
        /// </summary>
        string GetProductPath(string productName, bool throwOnError = true);

        /// <summary>
        /// Gets the installed test bits path for the specified product.
        /// </summary>
        string GetProductTestPath(string productName);

        /// <summary>
        /// Gets the cache path for the specified product.
        /// </summary>
        string GetCachePath(string productName);
    }
}
