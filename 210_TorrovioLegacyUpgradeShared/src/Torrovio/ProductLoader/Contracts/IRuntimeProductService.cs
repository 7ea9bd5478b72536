using System;

// ReSharper disable once CheckNamespace
namespace Torrovio.ProductLoader.Contracts
{
    /// <summary>
    /// Provides methods for retrieving and validating runtime product information.
    /// </summary>
    internal interface IRuntimeProductService
    {
        /// <summary>
        /// Validates whether a product is supported or should be forced to an older support version.
        /// NOTE: We are aware of the fact that the ref keyword is code smell. We are using it here
        /// to avoid breaking the signature of the method.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        /// <param name="version">The version of the product.</param>
        bool ValidateRuntimeProduct(ref string productName, Version version);

        /// <summary>
        /// Gets the latest installed torrovio product name.
        /// </summary>
        /// <returns>System.String.</returns>
        string GetLatestInstalledProductName();

        /// <summary>
        /// Gets the latest supported product name.
        /// </summary>
        /// <returns>The latest product name.</returns>
        string GetLatestSupportedProductName();

        /// <summary>
        /// Returns the latest supported product version.
        /// </summary>
        Version GetLatestSupportedProductVersion();

        /// <summary>
        /// Gets the installed product name.
        /// </summary>
        /// <param name="majorVersion">The major version.</param>
        /// <returns>System.String.</returns>
        string GetProductName(int? majorVersion);

        /// <summary>
        /// Gets the specialized package manifest.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        /// <param name="runtimeVersion">The runtime version.</param>
        /// <param name="packageManifestJson">The package manifest json.</param>
        /// <returns>Specialized Manifest.</returns>
        object GetSpecializedPackageManifest(string productName, Version runtimeVersion, string packageManifestJson);

        /// <summary>
        /// Gets the specialized package manifest name.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        /// <returns>string.</returns>
        string GetPackageManifestName(string productName);
    }
}
