/*
 * Contract for finding runtime product names, versions and package manifests;
 * ValidateRuntimeProduct takes productName by ref, so an implementation may change the caller's
 * value.
 */
using System;

namespace Torrovio.ProductLoader.Contracts;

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
