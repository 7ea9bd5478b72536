/*
 * Maps Runtime product names to their supported version ranges, package manifest types and
 * manifest file names, all taken from the static RUNTIME_PRODUCT_INFOS table. Callers validate or
 * correct a product name against a version, derive a name from a major version, or pick the type
 * to deserialize package manifest JSON into. Names absent from the table fall back to "Runtime"
 * when derived from a version, and to the latest supported product when a manifest type or name is
 * needed. Only GetLatestInstalledProductName consults the product environment.
 */
using Newtonsoft.Json;
using Torrovio.ProductLoader.Contracts;
using Torrovio.Updater.Models;
using Torrovio.Updater.Models.Package;
using Torrovio.Updater.TypeManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.ProductLoader.Services
{
    internal class RuntimeProductService : IRuntimeProductService
    {
        // latest product that UPL supports
        protected internal const string LATEST_SUPPORTED_PRODUCT = "Runtime3";

        /// <summary>
        /// Exclusive upper bound of the suffix loop in GetLatestInstalledProductName, so Runtime9
        /// is the highest name checked.
        /// </summary>
        private const int HIGHEST_PRODUCT_ITERATION = 10;
        private readonly IProductEnvironment mProductEnvironment;

        /// <summary>
        /// Ranges are by version: HighestVersion (19, int.MaxValue) admits every 19.x, and a null
        /// bound means no limit on that side, so Runtime3 covers 25.0 and above. The major ranges
        /// do not overlap, so the lookups below do not depend on enumeration order.
        /// </summary>
        protected internal static readonly Dictionary<string, RuntimeProductInfo> RUNTIME_PRODUCT_INFOS = new Dictionary<string, RuntimeProductInfo>(StringComparer.OrdinalIgnoreCase)
        {
            { "Runtime", new RuntimeProductInfo() { ProductName = "Runtime", HighestVersion = new Version(19, int.MaxValue), LowestVersion = new Version(19, 0), PackageManifestType = typeof(RuntimePackageManifest), PackageManifestName = "Deployment.manifest" } },
            { "Runtime2", new RuntimeProductInfo() { ProductName = "Runtime2", HighestVersion = new Version(22, int.MaxValue), LowestVersion = new Version(22, 0), PackageManifestType = typeof(Runtime2PackageManifest), PackageManifestName = "_package_.manifest" } },
            { LATEST_SUPPORTED_PRODUCT, new RuntimeProductInfo() { ProductName = LATEST_SUPPORTED_PRODUCT, HighestVersion = null, LowestVersion = new Version(25, 0), PackageManifestType = typeof(Runtime3PackageManifest), PackageManifestName = "_package_.manifest" } },
        };

        public RuntimeProductService() : this(new ProductEnvironment())
        {
        }

        internal RuntimeProductService(IProductEnvironment productEnvironment)
        {
            // validations
            if (productEnvironment == null)
            {
                throw new ArgumentNullException(nameof(productEnvironment));
            }

            // initialize
            mProductEnvironment = productEnvironment;
        }

        /// <summary>
        /// Returns false only when productName is a known product and the version lies outside its
        /// range; unknown names return true unchanged. On success the ref parameter is rewritten,
        /// either to the table key's casing or, for "Runtime" with no version, to the latest
        /// installed product. Example: ("runtime2", 22.5) passes and becomes "Runtime2";
        /// ("Runtime", 23.0) fails because 23.0 exceeds 19.MaxValue.
        /// </summary>
        public bool ValidateRuntimeProduct(ref string productName, Version version)
        {
            // validations
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException(nameof(productName));
            }

            // special handling for "Runtime"
            if (string.Compare(productName, "Runtime", StringComparison.OrdinalIgnoreCase) == 0 && version == null)
            {
                // get the latest installed product
                productName = GetLatestInstalledProductName();
                // "Runtime" with no version can become Runtime2 or Runtime3 here, with no range
                // check.
                return true;
            }

            // check if supplied product name is recognized
            foreach (var product in RUNTIME_PRODUCT_INFOS)
            {
                if (string.Compare(productName, product.Key, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    var productInfo = product.Value;

                    // Validate the version against the expected product
                    if ((productInfo.HighestVersion != null && version > productInfo.HighestVersion) ||
                        (productInfo.LowestVersion != null && version < productInfo.LowestVersion))
                    {
                        return false;
                    }

                    // Update the product name to match the resolved key (for case sensitivity correction)
                    productName = product.Key;
                    // Names match case-insensitively, so at most one key matches and the loop ends
                    // at it.
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks "Runtime", then "Runtime2" to "Runtime9" in order, keeping the last one found in
        /// the installed list, so {Runtime, Runtime3} yields "Runtime3". If none of them is
        /// installed, "Runtime" is still returned.
        /// </summary>
        public string GetLatestInstalledProductName()
        {
            // determine the list of available Runtime products
            List<string> products = mProductEnvironment.GetProducts().ToList();

            // Runtime is the base product, then we check incremental Runtime sequences up to Runtime 9
            string currentSearchProduct = "Runtime";
            int suffix = 1;
            string latestInstalledProduct = currentSearchProduct;
            while (suffix < HIGHEST_PRODUCT_ITERATION)
            {
                if (products.Contains(currentSearchProduct, StringComparer.OrdinalIgnoreCase))
                {
                    latestInstalledProduct = currentSearchProduct;
                }
                // suffix is incremented before use, so the name after "Runtime" is "Runtime2";
                // once suffix reaches 10 the loop stops before "Runtime10" is checked.
                currentSearchProduct = $"{"Runtime"}{++suffix}";
            }

            return latestInstalledProduct;
        }

        /// <summary>
        /// Example: 22 gives "Runtime2", 25 or 30 gives "Runtime3", and 20 falls in no range and
        /// gives "Runtime". A null majorVersion makes every lifted comparison false, so it passes
        /// the check below and ends with "Runtime".
        /// </summary>
        public string GetProductName(int? majorVersion)
        {
            if (majorVersion < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(majorVersion));
            }

            foreach (var product in RUNTIME_PRODUCT_INFOS)
            {
                string key = product.Key;
                RuntimeProductInfo productInfo = product.Value;
                if (productInfo.HighestVersion != null && productInfo.LowestVersion != null)
                {
                    // Only the Major parts of the bounds are compared, so their minor numbers play
                    // no part here.
                    if (majorVersion >= productInfo.LowestVersion.Major && majorVersion <= productInfo.HighestVersion.Major)
                    {
                        return key;
                    }
                }
                else if (productInfo.HighestVersion != null && productInfo.LowestVersion == null)
                {
                    if (majorVersion <= productInfo.HighestVersion.Major)
                    {
                        return key;
                    }
                }
                else if (productInfo.HighestVersion == null && productInfo.LowestVersion != null)
                {
                    if (majorVersion >= productInfo.LowestVersion.Major)
                    {
                        return key;
                    }
                }
            }

            // if no match found, just use "Runtime"
            return "Runtime";
        }

        /// <summary>
        /// Resolves the product name (from runtimeVersion.Major when none is given), picks that
        /// product's manifest type or the latest supported one for unknown names, deserializes the
        /// JSON into it and stamps the resolved name on the result. Example: no name with version
        /// 22.3 gives "Runtime2" and Runtime2PackageManifest. The cast to CommonPackageManifest
        /// requires every manifest type in the table to derive from it.
        /// </summary>
        public object GetSpecializedPackageManifest(string productName, Version runtimeVersion, string packageManifestJson)
        {
            // validations
            if (runtimeVersion == null)
            {
                throw new ArgumentNullException(nameof(runtimeVersion));
            }
            if (string.IsNullOrEmpty(packageManifestJson))
            {
                throw new ArgumentNullException(nameof(packageManifestJson));
            }

            // when no product name is provided, get from a hard-coded version rule, otherwise go down the road of Runtime products
            productName = string.IsNullOrEmpty(productName) ? GetProductName(runtimeVersion.Major) : productName;

            // Get the appropriate package manifest type based on the product name. However, if we can't find a match, we default to the latest supported product
            Type packageManifestType = RUNTIME_PRODUCT_INFOS.ContainsKey(productName) ? RUNTIME_PRODUCT_INFOS[productName].PackageManifestType : RUNTIME_PRODUCT_INFOS[LATEST_SUPPORTED_PRODUCT].PackageManifestType;

            // Deserialize the JSON into the appropriate type
            CommonPackageManifest manifest = (CommonPackageManifest)JsonConvert.DeserializeObject(packageManifestJson, packageManifestType);
            // Newtonsoft returns null for JSON such as "null", which is reported as
            // ApplicationException rather than returned.
            if (manifest == null)
            {
                throw new ApplicationException($"Failed to get '{packageManifestType.Name}' package manifest for product '{productName}'.");
            }

            // Since we can't always know the product name, the manifest object will infer the names from a variety of places instead
            manifest.RuntimeProductName = productName;

            // An unknown name given by the caller is still stored as RuntimeProductName, even
            // though the latest product's type was used.
            return manifest;
        }

        public string GetPackageManifestName(string productName)
        {
            // validations
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException(nameof(productName));
            }
            // - get expected package manifest name
            if (!RUNTIME_PRODUCT_INFOS.ContainsKey(productName))
            {
                // Unknown names get the latest product's manifest name, matching the fallback in
                // GetSpecializedPackageManifest.
                return RUNTIME_PRODUCT_INFOS[LATEST_SUPPORTED_PRODUCT].PackageManifestName;
            }
            return RUNTIME_PRODUCT_INFOS[productName].PackageManifestName;
        }

        public string GetLatestSupportedProductName() => LATEST_SUPPORTED_PRODUCT;

        public Version GetLatestSupportedProductVersion()
        {
            var productInfo = RUNTIME_PRODUCT_INFOS[LATEST_SUPPORTED_PRODUCT];
            // The latest product has no HighestVersion, so its LowestVersion, 25.0, stands for its
            // version.
            return productInfo.LowestVersion;
        }
    }
}
