using System;

namespace Torrovio.ProductLoader.Contracts
{
    /// <summary>
    /// Manages all runtime product lifecyle and settings. Like determining wheter a runtime product is valid.
    /// </summary>
    internal interface IRuntimeProductService
    {
        /// <summary>
        /// Whether a runtime product is valid
        /// </summary>
        /// <param name="productName">The name of the runtime product</param>
        /// <param name="version">The version of the runtime product</param>
        /// <returns>Returns true if the runtime product is valid, false otherwise</returns>
        /// <remarks>If the runtime product is not valid, the productName is changed
        /// to the latest version product name. If there is no latest known product then the productName
        /// is unchanged and this method returns false.</remarks>
        bool ValidateRuntimeProduct(ref string productName, Version version);

        /// <summary>
        /// Get the latest installed product
        /// </summary>
        /// <returns>Latest installed product or null if no supported product exist</returns>
        string GetLatestInstalledProductName();

        /// <summary>
        /// Get the latest supported product
        /// </summary>
        /// <returns>The product name of the latest supported produt</returns>
        string GetLatestSupportedProductName();

        /// <summary>
        /// Get the latest supported product version
        /// </summary>
        /// <returns>The latest supported product version</returns>
        Version GetLatestSupportedProductVersion();

        /// <summary>
        /// Get the runtime product name given a major version
        /// </summary>
        /// <param name="majorVersion">A null major version will return the older runtime product for backwards compatibility</param>
        /// <returns>Runtime product name</returns>
        string GetProductName(int? majorVersion);

        /// <summary>
        /// Create a platform specific package manifest
        /// </summary>
        /// <param name="productName">Runtime product name</param>
        /// <param name="runtimeVersion">Runtime version</param>
        /// <param name="packageManifestJson">Package manifest json</param>
        /// <returns>Platform specific package manifest loaded from json</returns>
        object GetSpecializedPackageManifest(string productName, Version runtimeVersion, string packageManifestJson);

        /// <summary>
        /// Build the name of the package manifest
        /// </summary>
        /// <param name="productName">Product name</param> 
        /// <returns>Returns the name of the package manifest</returns> 
        string GetPackageManifestName(string productName);
    }
}
