/*
 * Contract for resolving runtime products: validating a product name, which may be rewritten
 * through the ref parameter, finding the latest installed or supported product, and building
 * package manifests.
 */
using System;

namespace Torrovio.ProductLoader.Contracts
{
    internal interface IRuntimeProductService
    {
        bool ValidateRuntimeProduct(ref string productName, Version version);

        string GetLatestInstalledProductName();

        string GetLatestSupportedProductName();

        Version GetLatestSupportedProductVersion();

        string GetProductName(int? majorVersion);

        object GetSpecializedPackageManifest(string productName, Version runtimeVersion, string packageManifestJson);

        string GetPackageManifestName(string productName);
    }
}
