/*
 * Answers product path, search path, reference and file lookup requests, keeping one
 * ProductAssemblyResolver per primary and dependent product pair in a lock-guarded,
 * case-insensitive cache. Path and file lookups build a fresh ProductEnvironment or
 * ProductFileDiscovery on each call and keep no state. Dispose disposes every cached resolver and
 * drops the cache, so resolver-based calls cannot be served afterwards.
 */
using System;
using System.Collections.Generic;
using Torrovio.Core.Shared.Services;
using Torrovio.Updater.TypeManagement;

namespace RaltaRix.Updater;
internal class ProductSearchPathService : IProductSearchPathService, IDisposable
{
    /// <summary>
    /// Keys are primary|dependent, e.g. "Runtime3|" with no dependent; OrdinalIgnoreCase makes
    /// "runtime3|" hit the same entry.
    /// </summary>
    private Dictionary<string, ProductAssemblyResolver> mResolverFromProduct = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Creates and caches the no-dependent resolver for the product on first call.
    /// </summary>
    public bool RequiresResolution(string productName)
    {
        return GetResolver(productName).ProductAssemblyResolutionRequired;
    }

    public string GetProductPath(string productName)
    {
        IProductEnvironment productEnvironment = new ProductEnvironment();

        return productEnvironment.GetProductPath(productName, findAnyMatch: true);
    }

    public string GetApplicationPath()
    {
        IProductEnvironment productEnvironment = new ProductEnvironment();

        return productEnvironment.GetApplicationPath();
    }

    public ICollection<string> GetSearchPath(string productName, string dependentProduct, bool includeCache)
    {
        return GetResolver(productName, dependentProduct).GetPaths(includeCache);
    }

    /// <summary>
    /// Passes null, which GetResolver maps to the same empty key part as the one-argument
    /// GetResolver, so both share one cache entry.
    /// </summary>
    public ICollection<string> GetSearchPath(string productName, bool includeCache)
    {
        return GetSearchPath(productName, null, includeCache);
    }

    public ICollection<string> GetReferences(string productName, string dependentProduct, string assemblyName)
    {
        return GetResolver(productName, dependentProduct).GetReferences(assemblyName);
    }

    public ICollection<string> GetReferences(string productName, string assemblyName)
    {
        return GetReferences(productName, null, assemblyName);
    }

    public string GetLatestFile(string productName, string fileName)
    {
        ProductFileDiscovery productFileDiscovery = new ProductFileDiscovery();

        return productFileDiscovery.GetLatestFile(productName, fileName, false);
    }

    public string GetLatestFile(string productName, string[] subFolders, string fileName)
    {
        ProductFileDiscovery productFileDiscovery = new ProductFileDiscovery(subFolders, true);

        return productFileDiscovery.GetLatestFile(productName, fileName, false);
    }

    public string GetFile(string productName, string fileName, Version version)
    {
        ProductFileDiscovery productFileDiscovery = new ProductFileDiscovery();

        return productFileDiscovery.GetFile(productName, fileName, version, false);
    }

    private ProductAssemblyResolver GetResolver(string productName)
    {
        return GetResolver(productName, string.Empty);
    }

    private ProductAssemblyResolver GetResolver(string primaryProduct, string dependentProduct)
    {
        // Whitespace-only names are rejected too, with ArgumentNullException.
        if (string.IsNullOrWhiteSpace(primaryProduct))
        {
            throw new ArgumentNullException(nameof(primaryProduct));
        }

        // Null and whitespace dependents become empty so they all map to one key.
        if (string.IsNullOrWhiteSpace(dependentProduct))
        {
            dependentProduct = string.Empty;
        }

        // The lock makes lookup and add one step, so two threads asking for the same key cannot
        // both create a resolver and make Add throw on the duplicate.
        lock (mResolverFromProduct)
        {
            string cacheKey = primaryProduct + "|" + dependentProduct;

            if (mResolverFromProduct.TryGetValue(cacheKey, out ProductAssemblyResolver resolver))
            {
                // if resolver found in cache, simply return it

                return resolver;
            }

            // The resolver is given null rather than empty for no dependent; the key was already
            // built from the empty form.
            if (string.IsNullOrWhiteSpace(dependentProduct))
            {
                dependentProduct = null;
            }

            // if not found in cache, create a new one and add to cache

            resolver = new ProductAssemblyResolver(primaryProduct, AssemblyResolverFlag.None, dependentProduct);
            // The cache owns the resolver from here; it is disposed only in Dispose.
            mResolverFromProduct.Add(cacheKey, resolver);

            return resolver;
        }
    }

    public void Dispose()
    {
        if (mResolverFromProduct != null)
        {
            // Each cached resolver is disposed, then the dictionary is cleared and set to null, so
            // a second Dispose does nothing.
            foreach (ProductAssemblyResolver resolver in mResolverFromProduct.Values)
            {
                resolver.Dispose();
            }

            mResolverFromProduct.Clear();
            mResolverFromProduct = null;
        }
    }
}
