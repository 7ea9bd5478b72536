/*
 * Builds an asset deployment package for one design component. CreateAsset first primes the file
 * resolver with the component identity. It then gathers the name, workspace location, version data
 * and stored settings into a DeploymentInfo, and hands that and the resolver to the package
 * builder. When the builder succeeds, every finalizer registered for asset packages runs against
 * the component and the package path is returned. Builder failures and exceptions inside the
 * package step come back as false with an error message.
 */
using Torrovio.Core.Shared;
using Torrovio.Deployment.Design.AssetFinalizers;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.IO;

namespace Torrovio.Deployment.Design.Services
{
	/// <summary>
	/// Manages the creation of a asset
	/// </summary>
	[Service(typeof(IAssetCreator), ServiceType.Factory, SupportedContainers.MdiClient)]
	public class AssetCreator : IAssetCreator
	{
		readonly IWorkspaceIndexService mWorkspaceIndexService;
		readonly Torrovio.Core.ComponentServices.IComponentInfoService mComponentInfoService;
		readonly RaltaRix.Design.IAssetManager mAssetManager;
		readonly IAssetFinalizerManager mAssetFinalizerManager;
		readonly IPackageBuilder mPackageBuilder;
		readonly IAssetDeploymentFileResolver mDeploymentFileResolver;
		readonly Torrovio.Shared.ILogger mLogger;
		readonly Torrovio.Core.Shared.Services.IApplicationInformation mApplicationInformation;
		readonly Torrovio.Studio.Shared.IProjectInformationService mProjectInformationService;
		readonly Torrovio.Core.Services.IRuntimeProductNameService mRuntimeProductNameService;
		readonly IAssetSettingsService mAssetSettingsService;

		public AssetCreator(IWorkspaceIndexService workspaceIndexService,
							Torrovio.Core.ComponentServices.IComponentInfoService componentInfoService,
							RaltaRix.Design.IAssetManager assetManager,
							IAssetFinalizerManager assetFinalizerManager,
							IPackageBuilder packageBuilder,
							IAssetDeploymentFileResolver deploymentFileResolver,
							Torrovio.Shared.ILogger logger,
							Torrovio.Core.Shared.Services.IApplicationInformation applicationInformation,
							Torrovio.Studio.Shared.IProjectInformationService projectInformationService,
							Torrovio.Core.Services.IRuntimeProductNameService runtimeProductNameService,
							IAssetSettingsService assetSettingsService)
		{
			mWorkspaceIndexService = workspaceIndexService;
			mComponentInfoService = componentInfoService;
			mAssetManager = assetManager;
			mAssetFinalizerManager = assetFinalizerManager;
			mPackageBuilder = packageBuilder;
			mDeploymentFileResolver = deploymentFileResolver;
			mLogger = logger;
			mApplicationInformation = applicationInformation;
			mProjectInformationService = projectInformationService;
			mRuntimeProductNameService = runtimeProductNameService;
			mAssetSettingsService = assetSettingsService;
		}
		/// <summary>
		/// Create a standard asset deployment package.
		/// </summary>
		/// <remarks>This operation will attempt to create a standard asset deployment. The asset
		/// must already exist in the relational database. The asset will have a folder created
		/// wtih the name of the asset.
		/// </remarks>
		/// <param name="outputDirectory">Directory to place the new asset</param>
		/// <param name="designCompId">Unique identity of the new asset</param>
		/// <returns>True if successful</returns>
		public bool CreateAsset(string outputDirectory, global::RaltaRix.Design.ComponentIdentity designCompId)
		{
			// Convenience overload that discards the created file path and any error text.
			return CreateAsset(outputDirectory, designCompId, out _, out _);
		}
		/// <summary>
		/// Create a standard asset deployment package.
		/// </summary>
		/// <remarks>This operation will attempt to create a standard asset deployment. The asset
		/// must already exist in the relational database. The asset will have a folder created
		/// wtih the name of the asset.
		/// </remarks>
		/// <param name="outputDirectory">Directory to place the new asset</param>
		/// <param name="designCompId">Unique identity of the new asset</param>
		/// <param name="createdAsset">Out parameter specifying the asset created</param>
		/// <param name="error">Out parameter containing any errors</param>
		/// <returns>True if successful</returns>
		public bool CreateAsset(string outputDirectory, global::RaltaRix.Design.ComponentIdentity designCompId, out string createdAsset, out string error)
		{
			// The identity is validated before the directory, so a call with both missing reports
			// designCompId.
			if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(designCompId))
			{
				throw new ArgumentNullException("designCompId");
			}
			if (string.IsNullOrWhiteSpace(outputDirectory))
			{
				throw new ArgumentNullException("outputDirectory");
			}

			// Must run before CreatePackage uses the resolver, whose RootDirectory and
			// design-component queries throw when no identity has been set.
			mDeploymentFileResolver.Initialize(designCompId);

			// fill in package name and type
			string assetName = mComponentInfoService.GetName(designCompId);
			// For an output directory C:\Out and an asset named Pump, the package file is
			// C:\Out\Pump followed by ASSET_EXTENSION.
			string fileName = Path.Combine(outputDirectory, assetName + DeploymentConsts.ASSET_EXTENSION);

			FileInformation fileInformation = mWorkspaceIndexService.GetFileById(designCompId.ToString());

			// Path is the folder holding the asset's own workspace file, not the output directory.
			var deployInfo = new DeploymentInfo
			{
				Id = designCompId.ToString(),
				Name = assetName,
				PackageType = PackageType.Asset,
				Path = Path.GetDirectoryName(fileInformation.Path),
				RuntimeVersion = mApplicationInformation.ProductVersion,
				ProjectUpgradeVersion = mProjectInformationService.ProjectUpgradeVersion,
				RuntimeProductName = mRuntimeProductNameService.RuntimeProductName,
				XmlTransformationVersion = mProjectInformationService.XmlTransformationVersion,
				DeploymentVersion = mAssetManager.GetAssetVersion(designCompId.ToString())
			};

			// Without stored settings, BasedOnVersion and VersionHistory stay unset. Each stored
			// version string is parsed with System.Version, so "2.1" becomes Version 2.1. A
			// malformed string throws here, outside the try block, straight to the caller.
			var settings = mAssetSettingsService.GetSettings(designCompId.ToString(), true);
			if (settings != null)
			{
				if (settings.BasedOnVersion != null)
				{
					deployInfo.BasedOnVersion = new Version(settings.BasedOnVersion);
				}

				deployInfo.VersionHistory = new List<Version>();
				settings.VersionHistory.ForEach(version => deployInfo.VersionHistory.Add(new Version(version)));
			}

			// Both out values are cleared before the try, so every return path, including the
			// catch, leaves them assigned. createdAsset stays null unless every step succeeds.
			createdAsset = null;
			error = null;
			try
			{
				if (mPackageBuilder.CreatePackage(fileName, deployInfo, mDeploymentFileResolver, out error))
				{
					// Finalizers run only after the package was written, in the manager's order,
					// with primary registrations first. If one throws, the catch reports failure
					// and createdAsset stays null although the package file already exists.
					foreach (var assetFinalizer in mAssetFinalizerManager.GetFinalizers(PackageType.Asset))
					{
						assetFinalizer.FinalizeAsset(designCompId);
					}
					createdAsset = fileName;
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception e)
			{
				// The same text, naming the package file and carrying the exception message, is
				// returned to the caller and logged under the deployment category with the
				// exception attached.
				error = "Error creating asset deployment: '" + fileName + "'. " + e.Message;
				mLogger.LogError<AssetCreator>(Torrovio.Design.StudioLoggerConsts.DEPLOYMENT, e, error);
				return false;
			}
		}
	}
}
