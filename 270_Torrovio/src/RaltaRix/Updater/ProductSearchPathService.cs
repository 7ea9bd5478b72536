/*
 * Keeps one ProductAssemblyResolver per pair of primary and dependent product, and answers
 * resolution, search-path and reference queries through that cached resolver. All three of those
 * queries pass through GetResolver, which builds the key, looks it up under a lock and creates the
 * resolver on first use, so later calls for the same pair reuse it. Product paths and file lookups
 * bypass the cache and build a fresh ProductEnvironment or ProductFileDiscovery on every call.
 * Dispose releases every cached resolver, so it belongs after the last query.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Updater.TypeManagement;
using System;
using System.Collections.Generic;

namespace RaltaRix.Updater
{
    internal class ProductSearchPathService : IProductSearchPathService, IDisposable
    {
        /// <summary>
        /// Keyed by "primary|dependent" and compared case-insensitively, so "Runtime3|" and
        /// "runtime3|" share one resolver; the service owns each value and disposes it.
        /// </summary>
        private Dictionary<string, ProductAssemblyResolver> mResolverFromProduct;

        public ProductSearchPathService()
        {
            mResolverFromProduct = new Dictionary<string, ProductAssemblyResolver>(StringComparer.OrdinalIgnoreCase);
        }

        // ------------------------------ IProductSearchPathService ------------------------------

        /// <summary>
        /// Gets a value that determines whether a product is being loaded outside it's standard install directory.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <returns><value>true</value> if a product requires resolution; otherwise <value>false</value>.</returns>
        public bool RequiresResolution(string productName)
        {
            // - determine resolver
            ProductAssemblyResolver resolver = GetResolver(productName);

            // - check if metadata resolver is required
            return resolver.ProductAssemblyResolutionRequired;
        }

        /// <summary>
        /// Gets the full path for a given product.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <returns>The full path.</returns>
        public string GetProductPath(string productName)
        {
            // Nothing is cached here: each call builds a new ProductEnvironment and passes true as
            // its second argument.
            IProductEnvironment productEnvironment = new ProductEnvironment();
            return productEnvironment.GetProductPath(productName, true);
        }

        /// <summary>
        /// Gets the application (entry) path used to ensure compatible deployment of embedded products.
        /// </summary>
        public string GetApplicationPath()
        {
            IProductEnvironment productEnvironment = new ProductEnvironment();
            return productEnvironment.GetApplicationPath();
        }

        // - search path
        /// <summary>
        /// Gets the search path (as directories) for a given product.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <returns>Collection of paths.</returns>
        public ICollection<string> GetSearchPath(string productName, string dependentProduct, bool includeCache)
        {
            // - determine resolver
            ProductAssemblyResolver resolver = GetResolver(productName, dependentProduct);

            // - get search path
            return resolver.GetPaths(includeCache);
        }
        /// <summary>
        /// Passes a null dependent product, which GetResolver turns into an empty one, so this
        /// shares the resolver used by RequiresResolution for the same product.
        /// </summary>
        public ICollection<string> GetSearchPath(string productName, bool includeCache)
        {
            return GetSearchPath(productName, null, includeCache);
        }

        // - references
        /// <summary>
        /// Gets the references of a given assembly for a given product.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <returns>Collection of references.</returns>
        public ICollection<string> GetReferences(string productName, string dependentProduct, string assemblyName)
        {
            // - determine resolver
            ProductAssemblyResolver resolver = GetResolver(productName, dependentProduct);

            // - get references
            return resolver.GetReferences(assemblyName);
        }
        /// <summary>
        /// Uses the same "product|" resolver as the two-argument GetSearchPath, through a null
        /// dependent product.
        /// </summary>
        public ICollection<string> GetReferences(string productName, string assemblyName)
        {
            return GetReferences(productName, null, assemblyName);
        }

        // - latest file
        /// <summary>
        /// Gets the latest file version for a given file.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <param name="fileName">The file.</param>
        /// <returns>The path.</returns>
        public string GetLatestFile(string productName, string fileName)
        {
            // - get file
            ProductFileDiscovery discovery = new ProductFileDiscovery();
            return discovery.GetLatestFile(productName, fileName, false);
        }

        // - latest file with subFolders
        public string GetLatestFile(string productName, string[] subFolders, string fileName)
        {
            // - get file
            ProductFileDiscovery discovery = new ProductFileDiscovery(subFolders, true);
            // Unlike the overload above, the discovery is built with the sub-folders and true;
            // both pass false as the last argument of GetLatestFile.
            return discovery.GetLatestFile(productName, fileName, false);
        }

        /// <summary>
        /// Gets a file for a given file and version.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <param name="fileName">The file.</param>
        /// <param name="version">The version.</param>
        /// <returns>The path.</returns>
        public string GetFile(string productName, string fileName, Version version)
        {
            // - get file
            ProductFileDiscovery discovery = new ProductFileDiscovery();
            return discovery.GetFile(productName, fileName, version, false);
        }

        // ------------------------------ IDisposable ------------------------------

        /// <summary>
        /// Releases the unmanaged resources used by this instance and optionally releases the managed resources.
        /// </summary>
        public void Dispose()
        {
            // The dictionary is null only after a first Dispose, which makes a repeated call do
            // nothing.
            if (mResolverFromProduct != null)
            {
                foreach (ProductAssemblyResolver resolver in mResolverFromProduct.Values)
                {
                    resolver.Dispose();
                }
                mResolverFromProduct.Clear();
                // Dropping the dictionary is what the null check above reads as "already
                // disposed".
                mResolverFromProduct = null;
            }
        }

        // ------------------------------ PRIVATE ------------------------------

        private ProductAssemblyResolver GetResolver(string productName)
        {
            // An empty dependent product yields the key "productName|", the same key GetSearchPath
            // and GetReferences use when they pass null.
            return GetResolver(productName, string.Empty);
        }

        /// <summary>
        /// Returns the cached resolver for the pair, or creates and stores one; a missing primary
        /// product throws ArgumentNullException, while a null, empty or whitespace dependent
        /// product is normalized to empty so all three forms map to one key. Example: ("Runtime3",
        /// "  ") gives the key "Runtime3|".
        /// </summary>
        private ProductAssemblyResolver GetResolver(string primaryProduct, string dependentProduct)
        {
            // - validate
            if (string.IsNullOrWhiteSpace(primaryProduct))
            {
                throw new ArgumentNullException(nameof(primaryProduct));
            }
            if (string.IsNullOrWhiteSpace(dependentProduct))
            {
                dependentProduct = string.Empty;
            }

            // - find resolver
            lock (mResolverFromProduct)
            {
                // The lookup and the later Add run under one lock on the dictionary, so two
                // threads asking for a new pair cannot both create a resolver, which would make
                // the second Add throw for the duplicate key.
                string key = primaryProduct + "|" + dependentProduct;
                ProductAssemblyResolver resolver;
                if (mResolverFromProduct.TryGetValue(key, out resolver))
                {
                    return resolver;
                }

                // - create resolver
                if (string.IsNullOrWhiteSpace(dependentProduct))
                {
                    // The resolver gets null for "no dependent product", while the cache key keeps
                    // the empty string.
                    dependentProduct = null;
                }
                // The dependent product is always passed as a one-element array, holding null when
                // there is none.
                resolver = new ProductAssemblyResolver(primaryProduct, AssemblyResolverFlag.None, new string[] { dependentProduct });

                // - add resolver and return
                mResolverFromProduct.Add(key, resolver);

                return resolver;
            }
        }
    }
}
