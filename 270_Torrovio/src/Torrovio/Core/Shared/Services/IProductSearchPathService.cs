using System.Collections.Generic;

namespace Torrovio.Core.Shared.Services;

/// <summary>
/// Defines the methods which will be implemented for managing search path and retrieve resource
/// files based on the dependent product.
/// </summary>
public interface IProductSearchPathService
{
    /// <summary>
    /// Determines if the product needs to be resolved.
    /// </summary>
    /// <param name="productName">The product name.</param>
    bool RequiresResolution(string productName);

    /// <summary>
    /// Gets the physical path for the specified product in the context of the running application.
    /// </summary>
    /// <param name="productName">The product name.</param>
    /// <returns>The reference path or <see langword="null"/> if no path found for the specified product name.</returns>
    string GetProductPath(string productName);

    /// <summary>
    /// Gets the directory that the current application domain was set up from.
    /// </summary>
    /// <returns>The path to the current application domain.</returns>
    string GetApplicationPath();

    /// <summary>
    /// Gets the search path for the specified product name and dependent product.
    /// </summary>
    /// <param name="productName">The product name.</param>
    /// <param name="dependentProduct">The dependent product.</param>
    /// <param name="includeCache"><c>true</c> if to include cache in the path, <c>false</c> otherwise.</param>
    /// <returns>The product paths.</returns>
    ICollection<string> GetSearchPath(string productName, string dependentProduct, bool includeCache);

    /// <summary>
    /// Gets the product paths in the reference path for the specified product name.
    /// </summary>
    /// <param name="productName">The product name.</param>
    /// <param name="includeCache"><c>true</c> if to include cache in the path, <c>false</c> otherwise.</param>
    /// <returns>The product paths.</returns>
    ICollection<string> GetSearchPath(string productName, bool includeCache);

    /// <summary>
    /// Gets the target filename in the reference path based on the current product name and the dependent product.
    /// </summary>
    /// <param name="productName">The product name.</param>
    /// <param name="dependentProduct">The dependent product.</param>
    /// <param name="assemblyName">The assembly name.</param>
    ICollection<string> GetReferences(string productName, string dependentProduct, string assemblyName);

    /// <summary>
    /// Gets the target filename in the reference path based on the current product name.
    /// </summary>
    /// <param name="productName">The product name.</param>
    /// <param name="assemblyName">The assembly name.</param>
    ICollection<string> GetReferences(string productName, string assemblyName);

    /// <summary>
    /// Gets the latest product file path in the reference path based on the specified file name.
    /// </summary>
    /// <param name="productName">The product name.</param>
    /// <param name="fileName">Name of the file.</param>
    /// <returns>The latest product file path.</returns>
    string GetLatestFile(string productName, string fileName);

    /// <summary>
    /// Gets the latest product file path in the reference path based on the specified file name and sub folders.
    /// </summary>
    /// <param name="productName">The product name.</param>
    /// <param name="subFolders">The sub folders.</param>
    /// <param name="fileName">Name of the file.</param>
    /// <returns>The latest product file path.</returns>
    string GetLatestFile(string productName, string[] subFolders, string fileName);

    /// <summary>
    /// Gets the specific product file path in the reference path based on the specified file name and version.
    /// </summary>
    /// <param name="productName">The product name.</param>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="version">The version.</param>
    /// <returns>The product file path.</returns>
    string GetFile(string productName, string fileName, System.Version version);
} // end interface IProductSearchPathService
