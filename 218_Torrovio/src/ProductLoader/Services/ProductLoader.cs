/*
 * Generic loader for products that get no Runtime-specific loader. It supplies InternalLoad to
 * BaseLoader, which runs the base steps in order: ensure the download, run pre-load actions,
 * resolve the exe and launch it. The short constructor builds default services, and the long one
 * lets callers inject each service.
 */
using Torrovio.Updater.Services;
using Torrovio.ProductLoader.Contracts;
using System;
using Torrovio.Updater.Configuration;
using Torrovio.Updater.Models;
using Torrovio.Updater.TypeManagement;
using Torrovio.Updater.Utils.Services;
using Torrovio.Updater.Client;
using Torrovio.UpdaterService.Client;

namespace Torrovio.ProductLoader.Services
{
	public class ProductLoader : BaseLoader
	{
		/// <summary>
		/// Version handed over by the factory. Within this class it reaches only RunPreLoadActions.
		/// </summary>
		private readonly Version mLoadVersion;

		public ProductLoader(string productName, ProductManifest productManifest, string manifestLoadArgs, string loadArgs, Version loadVersion, bool suppressSplash,
			ProductLoaderOptions options) :
			this(productName, productManifest, manifestLoadArgs, loadArgs, loadVersion, suppressSplash,
			options, new ConfigurationManager(),
			new ProductService(),
			new ProductFileDiscovery(),
			new ProcessLauncher(),
			new AssemblyVerifier(),
			new SplashScreenController(),
			new UpdaterSyncController(),
			new LocalServiceResponseProvider())
		{
		}

		public ProductLoader(string productName, ProductManifest productManifest, string manifestLoadArgs, string loadArgs, Version loadVersion, bool suppressSplash,
			ProductLoaderOptions options, IConfiguration configuration, IProductService productService, IProductFileDiscovery productFileDiscovery,
			IProcessLauncher processLauncher, IAssemblyVerifier assemblyVerifier, ISplashScreenController splashScreenController, IUpdaterSyncController updaterSyncController, IResponseProvider responseProvider) 
			: base(productName, productManifest, manifestLoadArgs, loadArgs, suppressSplash, options, configuration,
				  productService, productFileDiscovery, processLauncher, assemblyVerifier, splashScreenController, updaterSyncController, responseProvider)
		{
			mLoadVersion = loadVersion;
		}

		protected override bool InternalLoad()
		{
			// Ensure that the version of the product is correct
			EnsureVersionDownloaded(null);

			// Run the pre-load actions, if any are supplied
			RunPreLoadActions(mLoadVersion);

			// Get the full path of the exe to load
			string loadExe = GetLoadExeFullPath(null);

			// Run the product
			Torrovio.Updater.Services.IProcess loadedProcess = LoadProcess(loadExe, string.Empty, string.Empty);
			// A null process means the launch failed. Apart from exceptions, this is the only way
			// InternalLoad returns false.
			if (loadedProcess == null)
				return false;

			// The loader releases its handle on return and reports success once the process has
			// started, without waiting on it.
			using (loadedProcess)
			{
				return true;
			}
		}
	}
}
