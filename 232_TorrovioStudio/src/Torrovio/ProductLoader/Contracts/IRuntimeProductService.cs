using System;

namespace Torrovio.ProductLoader.Contracts;

/// <summary>
/// Runtime product service interface
/// </summary>
internal interface IRuntimeProductService
{
    /// <summary>
    /// Validates the runtime product
    /// </summary>
    /// <param name="version">version</param>
    /// <param name="productName">productName</param>
    /// <returns>validation status</returns>
    bool ValidateRuntimeProduct(ref string productName, Version version);

    /// <summary>
    /// Gets the latest installed product name
    /// </summary>
    /// <returns>The latest product name</returns>
    string GetLatestInstalledProductName();

    /// <summary>
    /// Gets the latest supported product name
    /// </summary>
    /// <returns>The latest product name</returns>
    string GetLatestSupportedProductName();

    /// <summary>
    /// Gets the latest supported product version
    /// </summary>
    /// <returns>The latest product version</returns>
    Version GetLatestSupportedProductVersion();

    /// <summary>
    /// Gets latest legitimate product name for the given product version
    /// </summary>
    /// <param name="majorVersion">major version of the product</param>
    /// <returns>The product name</returns>
    string GetProductName(int? majorVersion);

    /// <summary>
    /// It will return a valid package manifest for a product. We are only validating torrovio development product as of now.
    /// Throws <code>ValidationException</code> there is a mismatch in version passed and in <param name="packageManifestJson"></param>
    /// </summary>
    /// <param name="productName">product name</param>
    /// <param name="runtimeVersion">runtime version</param>
    /// <param name="packageManifestJson">package manifest json</param>
    /// <returns>The package manifest</returns>
    object GetSpecializedPackageManifest(string productName, Version runtimeVersion, string packageManifestJson);

    /// <summary>
    /// Gets package manifest name for the product name
    /// </summary>
    /// <param name="productName">product name</param>
    /// <returns>package manifest name</returns>
    string GetPackageManifestName(string productName);
}
