using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Torrovio.Updater.Client;
using Torrovio.Updater.Configuration;
using Torrovio.Updater.Models;
using Torrovio.Updater.Models.Client;
using Torrovio.Updater.TypeManagement;
using Torrovio.UpdaterService.Client;

namespace Torrovio.Updater.Services
{
    /// <summary>
    /// Answers what is installed from the product folders (each holds its 'version.manifest') and
    /// their caches, and asks the local Updater service to download product versions from the
    /// distribution server named by the 'TorrovioDistribution' setting.
    /// </summary>
    public class ProductService : IProductService
    {
        private const string DISTRIBUTION_SETTING = "TorrovioDistribution";

        private readonly IProductEnvironment mProductEnvironment;
        private readonly IInstalledProductsResolver mInstalledProductsResolver;
        private readonly IProductFileDiscovery mProductFileDiscovery;
        private readonly IConfiguration mConfiguration;
        private readonly IResponseProvider mResponseProvider;

        public ProductService()
            : this(new ProductEnvironment(), new InstalledProductsResolver(), new ProductFileDiscovery(), new ConfigurationManager(), new LocalServiceResponseProvider())
        {
        }

        internal ProductService(IProductEnvironment productEnvironment, IInstalledProductsResolver installedProductsResolver,
            IProductFileDiscovery productFileDiscovery, IConfiguration configuration, IResponseProvider responseProvider)
        {
            mProductEnvironment = productEnvironment ?? throw new ArgumentNullException(nameof(productEnvironment));
            mInstalledProductsResolver = installedProductsResolver ?? throw new ArgumentNullException(nameof(installedProductsResolver));
            mProductFileDiscovery = productFileDiscovery ?? throw new ArgumentNullException(nameof(productFileDiscovery));
            mConfiguration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            mResponseProvider = responseProvider ?? throw new ArgumentNullException(nameof(responseProvider));
        }

        public bool IsConfigured()
        {
            return !string.IsNullOrWhiteSpace(mConfiguration.GetValue(DISTRIBUTION_SETTING));
        }

        /// <summary>
        /// Reads the manifest in the product folder; null when the product or its manifest is missing.
        /// A manifest that names no product is taken as the manifest of <paramref name="productName"/>.
        /// </summary>
        public ProductManifest GetProductManifest(string productName)
        {
            string file = GetProductFile(productName, ProductManifest.FILE_NAME);
            if (file == null)
            {
                return null;
            }

            string json = File.ReadAllText(file);
            int xmlEnd = json.IndexOf('>');
            if (xmlEnd >= 0 && xmlEnd < json.IndexOf('{'))
            {
                json = json.Substring(xmlEnd + 1);
            }

            var manifest = JsonConvert.DeserializeObject<ProductManifest>(json);
            if (manifest != null && string.IsNullOrWhiteSpace(manifest.Name))
            {
                manifest.Name = productName;
            }

            return manifest;
        }

        public string GetProductSplashScreenFile(string productName)
        {
            string splashScreen = GetProductManifest(productName)?.SplashScreen;
            if (string.IsNullOrWhiteSpace(splashScreen))
            {
                return null;
            }

            return Path.Combine(mProductEnvironment.GetProductPath(productName, false), splashScreen);
        }

        public bool IsProductDownloaded(string productName, string productVersion)
        {
            var version = Version.Parse(productVersion);
            if (version.Equals(GetInstalledVersion(productName)))
            {
                return true;
            }

            var cacheVersions = mProductFileDiscovery.GetCacheVersions(productName);
            return cacheVersions != null && cacheVersions.Contains(version);
        }

        /// <summary>
        /// Asks the local Updater service to download the version; true when it reports success.
        /// </summary>
        public bool DownloadProduct(string productName, string productVersion)
        {
            var status = mResponseProvider.GetServerResponse<DownloaderModuleStatus>($"action/download/{productName}/{productVersion}");
            return status != null && status.Result;
        }

        /// <summary>
        /// The newest of the installed version and the downloaded (cached) versions; null when none is known.
        /// </summary>
        public Version GetLatestVersion(string productName)
        {
            Version installed = GetInstalledVersion(productName);
            Version cached = mProductFileDiscovery.GetCacheVersions(productName)?.FirstOrDefault();
            if (installed == null || (cached != null && cached > installed))
            {
                return cached;
            }

            return installed;
        }

        private Version GetInstalledVersion(string productName)
        {
            if (GetProductFile(productName, ProductManifest.FILE_NAME) == null)
            {
                return null;
            }

            Version.TryParse(mInstalledProductsResolver.GetProductVersion(productName), out Version version);
            return version;
        }

        private string GetProductFile(string productName, string fileName)
        {
            string productPath = mProductEnvironment.GetProductPath(productName, false);
            if (string.IsNullOrEmpty(productPath))
            {
                return null;
            }

            string file = Path.Combine(productPath, fileName);
            return File.Exists(file) ? file : null;
        }
    }
}
