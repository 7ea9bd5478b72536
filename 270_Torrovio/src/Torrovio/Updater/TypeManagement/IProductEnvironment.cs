using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement;

/// <summary>
/// Represents an environment object used for discovering products, product
/// versions, and related meta data and operations.
/// </summary>
/// <remarks><para>
/// This interface does not define the behavior for finding product files directly.
/// Product files are discovered as part of other API, like the API for creating
/// an instance of an assembly loader, for example. Which will simply is not part of
/// this member.
/// </para></remarks>
internal interface IProductEnvironment
{
    /// <summary>
    /// Gets the availble products.
    /// </summary>
    /// <returns>The collection of available products</returns>
    ICollection<string> GetProducts();

    /// <summary>
    /// Gets the application path.
    /// </summary>
    string GetApplicationPath();

    /// <summary>
    /// Gets the product path. 
    /// </summary>
    /// <param name="productName">Product's name.</param>
    /// <param name="throwOnError">Whether to throw if the product path cannot be determined.</param>
    string GetProductPath(string productName, bool throwOnError = true);

    /// <summary>
    /// Gets the product test path. 
    /// </summary>
    /// <param name="productName">Product's name.</param>
    /// <returns>The product's path</returns>
    string GetProductTestPath(string productName);

    /// <summary>
    /// Gets the product cache path.
    /// </summary>
    /// <param name="productName">Product's name.</param>
    /// <returns>The product's cache path</returns>
    string GetCachePath(string productName);
}
