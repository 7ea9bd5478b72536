namespace Torrovio.Core.Services
{
    using System;
    using RaltaRix;
    using RaltaRix.Services;
    using Torrovio.Core.Shared.Services;
    using Torrovio.Shared;

    /// <summary>
    /// Defines the Product Information service.
    /// </summary>
    [Service(typeof(IProductInfoService), ServiceType.Local, SupportedContainers.RuntimeBuilderContainer | SupportedContainers.StandardComponentClassLoadContainer | SupportedContainers.RuntimeContainer)]
    public class ProductInfoService : IProductInfoService
    {
        private const string PNF_KEY_NAME = "Torrovio Native Foundation";

        private const string PBE_KEY_NAME = "Torrovio Browser Extension";

        private const string PRA_KEY_NAME = "Torrovio RPA Service";
        private const string PSE_KEY_NAME = "Torrovio Synchronization Engine";
        private const string POCR_KEY_NAME = "Torrovio Robotics OCR Essentials";
        private readonly IProductService mProductService;
        /// <summary>
        /// This one instance is returned for every missing product; Version is immutable, so
        /// handing it out repeatedly cannot change it.
        /// </summary>
        private readonly Version mDefaultVersion = new Version(0, 0, 0, 0);

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductInfoService" /> class.
        /// </summary>
        public ProductInfoService(IProductService productService)
        {
            this.mProductService = productService;
        }

        /// <inheritdoc />
        public Version GetPNFVersion()
        {
            // Every product lookup passes includeRequiredProducts: false and searches by the
            // constant's text; a missing key yields mDefaultVersion.
            return !this.mProductService.GetProductVersions(includeRequiredProducts: false).TryGetValue(PNF_KEY_NAME, out var pnfVersion) ? this.mDefaultVersion : pnfVersion;
        }

        /// <inheritdoc />
        public Version GetPBEVersion()
        {
            return !this.mProductService.GetProductVersions(includeRequiredProducts: false).TryGetValue(PBE_KEY_NAME, out var pbeVersion) ? this.mDefaultVersion : pbeVersion;
        }

        public Version GetRPAServiceVersion()
        {
            return !this.mProductService.GetProductVersions(includeRequiredProducts: false).TryGetValue(PRA_KEY_NAME, out var version) ? this.mDefaultVersion : version;
        }

        public Version GetSyncEngineVersion()
        {
            return !this.mProductService.GetProductVersions(includeRequiredProducts: false).TryGetValue(PSE_KEY_NAME, out var version) ? this.mDefaultVersion : version;
        }

        public Version GetOCRVersion()
        {
            return !this.mProductService.GetProductVersions(includeRequiredProducts: false).TryGetValue(POCR_KEY_NAME, out var version) ? this.mDefaultVersion : version;
        }

        public Version GetChromeVersion()
        {
            // Browser versions come from a separate dictionary keyed by the literal names "Chrome"
            // and "Edge" rather than by the product constants.
            return !this.mProductService.GetBrowserVersions().TryGetValue("Chrome", out var version) ? this.mDefaultVersion : version;
        }

        public Version GetEdgeVersion()
        {
            return !this.mProductService.GetBrowserVersions().TryGetValue("Edge", out var version) ? this.mDefaultVersion : version;
        }
    }
}
