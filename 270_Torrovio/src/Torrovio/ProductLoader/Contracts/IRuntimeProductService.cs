/*
 * Contract for choosing runtime products by name or version and for reading their package
 * manifests.
 */
using System;

namespace Torrovio.ProductLoader.Contracts;

internal interface IRuntimeProductService
{
    /// <summary>
    /// The ref parameter lets an implementation replace the caller's product name.
    /// </summary>
    bool ValidateRuntimeProduct(ref string productName, Version version);
    string GetLatestInstalledProductName();
    string GetLatestSupportedProductName();
    Version GetLatestSupportedProductVersion();
    string GetProductName(int? majorVersion);

    // Deals with the completely generic underlying value types that the runtime will deserialize
    // from the Package Manifest JSON files
    object GetSpecializedPackageManifest(string productName, Version runtimeVersion, string packageManifestJson);

    string GetPackageManifestName(string productName);
}
