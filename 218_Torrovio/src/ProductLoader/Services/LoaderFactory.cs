/*
 * Picks and builds the loader for a product. Create settles the product name from the name and
 * version given, checks that the product's folder exists and fetches its manifest. CreateLoader
 * then chooses a Runtime-specific loader or the generic one. Each failed step logs and returns
 * null instead of throwing, so callers must check for null. The four services are fixed at
 * construction and shared by every call.
 */
using System;
using Torrovio.Updater;
using Torrovio.Updater.Services;
using Torrovio.Updater.TypeManagement;
using Torrovio.Updater.Configuration;
using Torrovio.ProductLoader.Contracts;
using Torrovio.Updater.Models;

namespace Torrovio.ProductLoader.Services
{
	public class LoaderFactory
	{
		/// <summary>
		/// Config section and key read in CreateLoader. A true value hides the splash even when
		/// options.NoSplash is false.
		/// </summary>
		private const string LOADER_CONFIG_SECTION = "ProductLoader";
		private const string HIDE_SPLASH_SCREEN = "HideSplashScreen";

		private readonly IProductService mProductService;
		private readonly IProductEnvironment mProductEnvironment;
		private readonly IDialogService mDialogService;
		private readonly IConfiguration mConfiguration;

		public LoaderFactory() :
			this(new ProductService(), new ProductEnvironment(), new DialogService(), new ConfigurationManager())
		{
		}

		/// <summary>
		/// Internal constructor used for unit testing where all dependencies can be specified by the caller
		/// </summary>
		protected internal LoaderFactory(IProductService productService, IProductEnvironment productEnvironment, IDialogService dialogService, IConfiguration configuration)
		{
			// Each dependency is required. Failing here means later calls can use the fields
			// without null checks.
			if (productService == null)
				throw new ArgumentNullException("productService");

			if (productEnvironment == null)
				throw new ArgumentNullException("productEnvironment");

			if (dialogService == null)
				throw new ArgumentNullException("dialogService");

			if (configuration == null)
				throw new ArgumentNullException("configuration");

			mProductService = productService;
			mProductEnvironment = productEnvironment;
			mDialogService = dialogService;
			mConfiguration = configuration;
		}

		public BaseLoader Create(string productName, Version version, ProductLoaderOptions options, string loadArgs)
		{
            // If product name is not supplied, figure out product name based on version or latest installed
            if (string.IsNullOrWhiteSpace(productName))
            {
                // With no name and no version, PRODUCT_RUNTIME2 wins if its folder exists. This
                // probe passes false, so no dialog appears, though a miss is still logged as an
                // error. With a version, only major 19 selects PRODUCT_RUNTIME: 19.3 gives
                // PRODUCT_RUNTIME, while 22.1 or 20.0 give PRODUCT_RUNTIME2.
                if (version == null)
                    productName = IsProductInstalled(ProductLoaderUtils.PRODUCT_RUNTIME2, false) ? ProductLoaderUtils.PRODUCT_RUNTIME2 : ProductLoaderUtils.PRODUCT_RUNTIME;
                else
                    productName = version.Major == 19 ? ProductLoaderUtils.PRODUCT_RUNTIME : ProductLoaderUtils.PRODUCT_RUNTIME2;
            }
            // If product name is a legacy product name Runtime, make sure version falls within range
            else if (string.Compare(productName, ProductLoaderUtils.PRODUCT_RUNTIME, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (version != null)
                {
                    // The legacy name accepts only major 19. For example, version 22.0 logs an
                    // error and Create returns null.
                    if (version.Major != 19)
                    {
                        Logger.Error($"Product {productName} version {version} is not supported.");
                        return null;
                    }

                    // Reassigning the constant normalizes the caller's casing, since the name was
                    // matched case-insensitively.
                    productName = ProductLoaderUtils.PRODUCT_RUNTIME;
                }
                else
                    productName = IsProductInstalled(ProductLoaderUtils.PRODUCT_RUNTIME2, false) ? ProductLoaderUtils.PRODUCT_RUNTIME2 : ProductLoaderUtils.PRODUCT_RUNTIME;
            }
            // If product name is Runtime2, make sure version falls within range
            else if (string.Compare(productName, ProductLoaderUtils.PRODUCT_RUNTIME2, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Majors below 21 are refused; no version, or 21.0 and up, pass. So 19.x with this
                // name returns null rather than switching products.
                if (version != null && version.Major < 21)
                {
                    Logger.Error($"Product {productName} version {version} is not supported.");
                    return null;
                }
                
                productName = ProductLoaderUtils.PRODUCT_RUNTIME2;
            }

            // This check passes true, so a missing product also shows the user an error dialog
            // before null is returned.
            if (!IsProductInstalled(productName, true))
                return null;

			ProductManifest manifest;
			if (!GetManifest(productName, out manifest))
				return null;

			return CreateLoader(manifest, version, options, loadArgs);
		}

		private bool IsProductInstalled(string productName, bool showError)
		{
			// Discover the local path of the product
			string productPath = mProductEnvironment.GetProductPath(productName, false);

			// Installed means the environment reports a non-empty path and that directory exists
			// on disk.
			bool isProductInstalled = !string.IsNullOrEmpty(productPath) && System.IO.Directory.Exists(productPath);
			if (isProductInstalled)
				Logger.Debug(string.Format("Product {0} is installed", productName));
			else
			{
				Logger.Error(string.Format("Product {0} is not installed", productName));

				if (showError)
				{
					mDialogService.ShowError(string.Format("{0} product is not installed. Product Loader cannot continue.",
						productName));
				}
			}

			return isProductInstalled;
		}

		private bool GetManifest(string productName, out ProductManifest manifest)
		{
			manifest = null;

			// Exceptions from the product service are logged and turned into false, so Create
			// returns null instead of throwing.
			try
			{
				manifest = mProductService.GetProductManifest(productName);
				if (manifest == null)
				{
					Logger.Error("Unable to find manifest. Product: '" + productName + "'");
					return false;
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Error getting manifest. Product: '" + productName + "'", ex);
				return false;
			}

			Logger.Debug("Get product manifest. Product: '" + productName + "'");
			return true;
		}

        private BaseLoader CreateLoader(ProductManifest manifest, Version version, ProductLoaderOptions options, string loadArgs)
		{
			// A manifest without a launch exe cannot be run, so no loader is built.
			if (string.IsNullOrWhiteSpace(manifest.LaunchExe))
			{
				Logger.Error($"Manifest does not specify LoadExe. Product: '{manifest.Name}'");
				return null;
			}

			// Either the option or the config flag suppresses the splash. Because of
			// short-circuiting, the config value is read only when NoSplash is false.
			bool suppressSplash = options.NoSplash || mConfiguration.GetValue<bool>(LOADER_CONFIG_SECTION, HIDE_SPLASH_SCREEN);
            BaseLoader loader;

            // UseBasicLoader skips both Runtime-specific branches, so even a Runtime product gets
            // the generic ProductLoader. Names are matched case-insensitively against the
            // manifest's name, not the resolved productName.
            if (!options.UseBasicLoader && string.Compare(manifest.Name, ProductLoaderUtils.PRODUCT_RUNTIME, StringComparison.OrdinalIgnoreCase) == 0)
            {
                loader = new RuntimeLoader(manifest, manifest.LaunchArgs, loadArgs, suppressSplash, options);
                Logger.Debug("Created Runtime loader");
            }
            else if (!options.UseBasicLoader && string.Compare(manifest.Name, ProductLoaderUtils.PRODUCT_RUNTIME2, StringComparison.OrdinalIgnoreCase) == 0)
            {
                loader = new Runtime2Loader(manifest, manifest.LaunchArgs, loadArgs, suppressSplash, options);
                Logger.Debug("Created Runtime2 loader");
            }
            else
			{
				// Only the generic loader receives the requested version.
				loader = new ProductLoader(manifest.Name, manifest, manifest.LaunchArgs, loadArgs, version, suppressSplash, options);
				Logger.Debug("Created generic loader.  Product: '" + manifest.Name + "'");
			}

			return loader;
		}
	}
}
