/*
 * Declares how a runtime decides which product versions it can use, finds the latest installed and
 * supported products, and turns a product's package manifest JSON into a product-specific object.
 */
namespace Torrovio.ProductLoader.Contracts
{
    /// <summary>
    /// ValidateRuntimeProduct takes the product name by ref, so an implementation may give back a
    /// different name than the caller passed in.
    /// </summary>
    interface IRuntimeProductService
    {
        /// <summary>Determines can the specific product be used with this runtime.</summary>
        bool ValidateRuntimeProduct(ref string productName, System.Version version);
        /// <summary>Gets the name of the latest installed product.</summary>
        string GetLatestInstalledProductName();
        /// <summary>Gets the name of the latest supported product.</summary>
        string GetLatestSupportedProductName();
        /// <summary>Gets the latest supported product version.</summary>
        System.Version GetLatestSupportedProductVersion();
        /// <summary>Gets the name of the product.</summary>
        string GetProductName(int? majorVersion);
        /// <summary> Converts product package manifest from json to needed object </summary>
        object GetSpecializedPackageManifest(string productName, System.Version runtimeVersion, string packageManifestJson);
        string GetPackageManifestName(string productName);
    }
}
