/*
 * Reports installed products and their versions from the product environment. Product lists come
 * straight from the environment, optionally minus one name; versions are read from a
 * version.manifest file in the product's install or test folder. The manifest is scanned line by
 * line for a "Version": entry rather than parsed as JSON, and every failure along the version path
 * returns null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torrovio.Updater.TypeManagement
{
    internal class InstalledProductsResolver : IInstalledProductsResolver
    {
        private readonly IProductEnvironment mProductEnvironment;

        protected internal const string VERSION_MANIFEST = "version.manifest";

        public InstalledProductsResolver() : this(new ProductEnvironment())
        {
        }

        protected internal InstalledProductsResolver(IProductEnvironment productEnvironment)
        {
            // validations
            if (productEnvironment == null)
            {
                throw new ArgumentNullException(nameof(productEnvironment));
            }
            mProductEnvironment = productEnvironment;
        }

        // ------------------------------ IInstalledProductsResolver ------------------------------

        /// <summary>
        /// Gets all installed products.
        /// </summary>
        public ICollection<string> GetProducts(string excludeProductName = null)
        {
            // - get products
            ICollection<string> products = mProductEnvironment.GetProducts();
            if (string.IsNullOrEmpty(excludeProductName))
            {
                // Without an exclusion the collection is returned exactly as the environment gave
                // it.
                return products;
            }

            // - remove 'excludeProductName'
            var result = products.ToList();
            // Removal ignores case and drops every matching entry; working on a list copy leaves
            // the environment's collection untouched.
            result.RemoveAll(p => p.Equals(excludeProductName, StringComparison.OrdinalIgnoreCase));

            return result;
        }

        /// <summary>
        /// Determines whether [contains product] [the specified product name].
        /// </summary>
        public bool ContainsProduct(string productName)
        {
            // - validations
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException(nameof(productName));
            }

            // - check
            ICollection<string> products = GetProducts();
            // Case-insensitive match over the full, unfiltered product list.
            var result = products.Where(p => p.Equals(productName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            return !string.IsNullOrEmpty(result);
        }

        /// <summary>
        /// Gets a value indicating the underlying installed product version (implemented by the 'Updater').
        /// </summary>
        /// <param name="productName">Product name (e.g. 'Runtime', 'Runtime2', 'Runtime3', etc.).</param>
        /// <returns></returns>
        public string GetProductVersion(string productName)
        {
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException(nameof(productName));
            }

            // - get product path 
            string productPath = mProductEnvironment.GetProductPath(productName, true);
            // The install path must exist as a directory; otherwise the error is logged and null
            // is returned before any manifest is read.
            if (string.IsNullOrEmpty(productPath) || !Directory.Exists(productPath))
            {
                System.Diagnostics.Trace.TraceError($"Product {productName} path '{productPath}' does not exist");

                return null;
            }

            // - version manifest
            return GetVersionManifestVersion(productName, productPath, true);
        }

        /// <summary>
        /// Gets a value indicating the underlying installed product test version.
        /// </summary>
        /// <param name="productName">Product name (e.g. 'Runtime', 'Runtime2', 'Runtime3', etc.).</param>
        /// <returns></returns>
        public string GetProductTestVersion(string productName)
        {
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException(nameof(productName));
            }

            // - get product path 
            string productPath = mProductEnvironment.GetProductTestPath(productName);
            // Unlike GetProductVersion, the test path is not checked for existence, and a missing
            // manifest is not logged, since logOnError is false.
            if (string.IsNullOrEmpty(productPath))
            {
                return null;
            }

            // - version manifest
            return GetVersionManifestVersion(productName, productPath, false);
        }

        // ------------------------------ PRIVATE ------------------------------

        private string GetVersionManifestVersion(string productName, string path, bool logOnError)
        {
            string fileName = Path.Combine(path, VERSION_MANIFEST);
            if (!System.IO.File.Exists(fileName))
            {
                if (logOnError)
                {
                    System.Diagnostics.Trace.TraceError($"Product {productName} manifest file '{fileName}' does not exist");
                }
                return null;
            }

            // The whole file is read, but scanning ends early, so a Version entry placed after the
            // "Files": line is never found.
            string[] lines = System.IO.File.ReadAllLines(fileName);
            foreach (string line in lines)
            {
                // - look for Version
                int index = line.IndexOf(@"""Version"":");
                if (index >= 0)
                {
                    // - remove header up until the first comma
                    string result = line.Substring(index + @"""Version"":".Length);
                    if (!string.IsNullOrEmpty(result))
                    {
                        // Cutting at the first comma drops anything after the value on the same
                        // line; a value with no comma, as when Version ends its object, is kept
                        // whole.
                        index = result.IndexOf(@",");
                        if (index >= 0)
                        {
                            result = result.Substring(0, index);
                        }
                    }

                    // - nothing else to do
                    if (string.IsNullOrEmpty(result))
                    {
                        // An empty value ends the search with null rather than checking later
                        // lines.
                        break;
                    }

                    // - check if enclosed in quotes
                    result = result.Trim();
                    if (result.StartsWith(@"""", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only one quote is removed from each end, and only after surrounding
                        // whitespace has been trimmed.
                        result = result.Substring(1);
                    }
                    if (result.EndsWith(@"""", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result.Substring(0, result.Length - 1);
                    }

                    // - validate version
                    if (!Version.TryParse(result, out var version))
                    {
                        // Version.TryParse needs two to four numeric parts, so "1" or "1.2-beta"
                        // ends the search with null.
                        break;
                    }
                    // The cleaned string is returned, not the parsed Version, so its formatting
                    // stays as written.
                    return result;
                }

                // - exit early - optimization
                if (line.IndexOf(@"""Files"":") >= 0)
                {
                    break;
                }
            }

            return null;
        }
    }
}
