using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;

namespace Torrovio.ProductLoader.Contracts;

/// <summary>
/// Provides functionality for handling runtime products.
/// </summary>
internal interface IRuntimeProductService
{
    /// <summary>
    /// Validates whether the specified product and runtime version are supported by the current runtime environment.
    /// </summary>
    bool ValidateRuntimeProduct(ref string? productName, Version version);

    /// <summary>
    /// Gets the name of the latest installed supported product.
    /// </summary>
    string GetLatestInstalledProductName();

    /// <summary>
    /// Gets the name of the latest supported cached product.
    /// </summary>
    string GetLatestSupportedProductName();

    /// <summary>
    /// Gets the latest supported product version.
    /// </summary>
    Version GetLatestSupportedProductVersion();

    /// <summary>
    /// Gets the product name associated with the specified major version.
    /// </summary>
    string? GetProductName(int? majorVersion);

    /// <summary>
    /// Gets the specialized package manifest parser for the specified product and runtime version.
    /// </summary>
    object GetSpecializedPackageManifest(string? productName, Version runtimeVersion, string packageManifestJson);

    /// <summary>
    /// Gets the package manifest name associated with the specified product.
    /// </summary>
    string GetPackageManifestName(string? productName);
}
