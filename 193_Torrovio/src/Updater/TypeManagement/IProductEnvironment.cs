using System.Collections.Generic;
using Microsoft.Win32;

namespace Torrovio.Updater.TypeManagement;

/// <summary>
/// Provides methods to obtain application and product specific paths on the machine.
/// </summary>
internal interface IProductEnvironment
{
    /// <summary>
    /// Gets the products that are registered with the current user/machine.
    /// </summary>
    ICollection<string> GetProducts();

    /// <summary>
    /// Gets the application path for the current user/machine.
    /// </summary>
    string GetApplicationPath();

    /// <summary>
    /// Gets the path to the specified product's executable on the specified machine.
    /// </summary>
    string GetProductPath(string productName, bool throwOnError = true);

    /// <summary>
    /// Gets the path to the specified product's test executable on the specified machine.
    /// </summary>
    string GetProductTestPath(string productName);

    /// <summary>
    /// Gets the path to the cached version of the specified product.
    /// </summary>
    string GetCachePath(string productName);
}
