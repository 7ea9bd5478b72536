/*
 * Chooses which asset download service to hand out. A live server connection wins and yields the
 * remote service. Otherwise, a configured local asset folder that currently exists yields the
 * local service. With neither, the caller gets an ApplicationException, or null when throwError is
 * false.
 */
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Design.Services;
using Torrovio.Core.Services;
using System;

namespace Torrovio.Deployment.Design.Services
{
	/// <summary>
	/// A factory class that creates instances of IAssetDownloadService.
	/// </summary>
	/// <remarks>This class uses the IServerConnectionService to determine if an instance of
	/// IRemoteAssetDownloadService should be created. If the IServerConnectionService is not connected, an instance
	/// of ILocalAssetDownloadService is created. An exception will be thrown if an IAssetDownloadService could
	/// not be created.</remarks>
	[Service(typeof(IAssetDownloadFactory), ServiceType.Factory, SupportedContainers.MdiClient)]
	public class AssetDownloadFactory : IAssetDownloadFactory
	{
		readonly IDIProvider mDIProvider;
		readonly IServerConnectionService mServerConnectionService;
		readonly IAssetConfigurationService mAssetConfigurationService;

		public AssetDownloadFactory(IDIProvider diProvider, IServerConnectionService serverConnectionService,
			IAssetConfigurationService assetConfigurationService)
		{
			mDIProvider = diProvider;
			mServerConnectionService = serverConnectionService;
			mAssetConfigurationService = assetConfigurationService;
		}

		/// <summary>
		/// Creates an instance of IAssetDownloadService
		/// </summary>
		/// <param name="throwError">True if an exception should be thrown if the service could not be created</param>
		/// <returns>An instance of IAssetDownloadService</returns>
		public IAssetDownloadService CreateDownloadService(bool throwError = true)
		{
			// check if a remote asset service should be used 
			if (mServerConnectionService.IsConnected)
			{
				// Checked first, so a connected server is used even when a local asset folder is
				// also configured.
				return mDIProvider.GetInstance<IRemoteAssetDownloadService>();
			}

			// check if a local asset service be used
			if (mAssetConfigurationService.IsConfigured())
			{
				// Reached only when IsConfigured found a non-empty asset path whose folder exists
				// at this moment.
				return mDIProvider.GetInstance<ILocalAssetDownloadService>();
			}

			// throw the exception if the flag is true
			if (throwError)
			{
				// Callers that pass throwError as false must handle a null return instead of this
				// exception.
				throw new ApplicationException($"Failed to create an instance of {typeof(IAssetDownloadService)} type");
			}

			// return null if throwError is false
			return null;
		}
	}
}
