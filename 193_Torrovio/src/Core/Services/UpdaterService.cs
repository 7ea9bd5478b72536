using System;
using System.Collections.Generic;
using Torrovio.RaltaRix;
using Torrovio.Updater.TypeManagement;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Implementation of <see cref="IUpdaterService"/> over the updater's product environment.
    /// </summary>
    [Service(typeof(IUpdaterService), ServiceType.Singleton, SupportedContainers.Anywhere)]
    public class UpdaterService : IUpdaterService
    {
        private readonly IProductEnvironment mProductEnvironment;
        private readonly IProductFileDiscovery mProductFileDiscovery;

        public UpdaterService()
            : this(new ProductEnvironment())
        {
        }

        internal UpdaterService(IProductEnvironment productEnvironment)
        {
            mProductEnvironment = productEnvironment;
            mProductFileDiscovery = new ProductFileDiscovery(productEnvironment, false, null, false);
        }

        /// <inheritdoc/>
        public ICollection<string> GetProducts()
        {
            return mProductEnvironment.GetProducts();
        }

        /// <inheritdoc/>
        public string GetProductPath(string productName)
        {
            return mProductEnvironment.GetProductPath(productName, false);
        }

        /// <inheritdoc/>
        public string GetCachePath(string productName)
        {
            return mProductEnvironment.GetCachePath(productName);
        }

        /// <inheritdoc/>
        public IList<Version> GetCacheVersions(string productName)
        {
            return mProductFileDiscovery.GetCacheVersions(productName);
        }
    }
}
