using System;
using System.Collections.Generic;
using RaltaRix.Design;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Settings;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Deployment.Design.Services
{
	/// <summary>
	/// Creates the deployment package of the open project, or the project asset package when the project is deployed
	/// as an asset. The package is written to the output directory (the project's bin folder when none is given) under
	/// the given file name (the project's name and the package or asset extension when none is given).
	/// </summary>
	[Service(typeof(IDeploymentCreator), ServiceType.Factory, SupportedContainers.Design | SupportedContainers.Studio)]
	public class DeploymentCreator : IDeploymentCreator
	{
		readonly IPackageBuilder mPackageBuilder;
		readonly IDeploymentFileResolver mDeploymentFileResolver;
		readonly IProjectInformationService mProjectInformationService;
		readonly IProjectSettingsService mProjectSettingsService;
		readonly IAssetSettingsService mAssetSettingsService;
		readonly IAssetFinalizerManager mAssetFinalizerManager;
		readonly IApplicationInformation mApplicationInformation;
		readonly IRuntimeProductNameService mRuntimeProductNameService;
		readonly IFileService mFileService;
		readonly IDirectoryService mDirectoryService;
		readonly ILogger mLogger;

		public DeploymentCreator(IPackageBuilder packageBuilder,
								 IDeploymentFileResolver deploymentFileResolver,
								 IProjectInformationService projectInformationService,
								 IProjectSettingsService projectSettingsService,
								 IAssetSettingsService assetSettingsService,
								 IAssetFinalizerManager assetFinalizerManager,
								 IApplicationInformation applicationInformation,
								 IRuntimeProductNameService runtimeProductNameService,
								 IFileService fileService,
								 IDirectoryService directoryService,
								 ILogger logger)
		{
			mPackageBuilder = packageBuilder;
			mDeploymentFileResolver = deploymentFileResolver;
			mProjectInformationService = projectInformationService;
			mProjectSettingsService = projectSettingsService;
			mAssetSettingsService = assetSettingsService;
			mAssetFinalizerManager = assetFinalizerManager;
			mApplicationInformation = applicationInformation;
			mRuntimeProductNameService = runtimeProductNameService;
			mFileService = fileService;
			mDirectoryService = directoryService;
			mLogger = logger;
		}

		public bool Deploy(out string createdPackageFileName, out string errorMessage)
		{
			return Deploy(null, null, false, false, out createdPackageFileName, out errorMessage);
		}

		public bool Deploy(string outputDirectory, out string createdPackageFileName, out string errorMessage)
		{
			return Deploy(outputDirectory, null, false, false, out createdPackageFileName, out errorMessage);
		}

		public bool Deploy(string outputDirectory, string packageFileName, out string errorMessage)
		{
			return Deploy(outputDirectory, packageFileName, false, false, out _, out errorMessage);
		}

		public bool Deploy(string outputDirectory, string packageFileName, out string createdPackageFileName, out string errorMessage)
		{
			return Deploy(outputDirectory, packageFileName, false, false, out createdPackageFileName, out errorMessage);
		}

		public bool Deploy(string outputDirectory, string packageFileName, bool deployAsAsset, bool suppressErrors, out string createdPackageFileName, out string errorMessage)
		{
			createdPackageFileName = null;
			errorMessage = null;

			var projectPath = mProjectInformationService.ProjectPath;
			if (string.IsNullOrWhiteSpace(projectPath))
			{
				errorMessage = "No project is open.";
				return false;
			}

			var projectDirectory = mFileService.GetDirectoryName(projectPath);
			var projectName = mFileService.GetFileNameWithoutExtension(projectPath);

			if (string.IsNullOrWhiteSpace(outputDirectory))
			{
				outputDirectory = mFileService.CombinePaths(projectDirectory, DeploymentConsts.OUTPUT_DIRECTORY);
			}

			if (string.IsNullOrWhiteSpace(packageFileName))
			{
				packageFileName = projectName + (deployAsAsset ? DeploymentConsts.ASSET_EXTENSION : DeploymentConsts.PACKAGE_EXTENSION);
			}

			if (!mDirectoryService.DirectoryExists(outputDirectory) && !mDirectoryService.CreateDirectory(outputDirectory))
			{
				errorMessage = $"Unable to create the output directory '{outputDirectory}'.";
				return false;
			}

			var fileName = mFileService.CombinePaths(outputDirectory, packageFileName);
			var projectId = mProjectInformationService.ProjectId;

			var deployInfo = new DeploymentInfo
			{
				Id = projectId,
				Name = projectName,
				PackageType = deployAsAsset ? PackageType.ProjectAsset : PackageType.Project,
				Path = projectDirectory,
				RuntimeVersion = mApplicationInformation.ProductVersion,
				ProjectUpgradeVersion = mProjectInformationService.ProjectUpgradeVersion,
				RuntimeProductName = mRuntimeProductNameService.RuntimeProductName,
				XmlTransformationVersion = mProjectInformationService.XmlTransformationVersion,
				SuppressErrorBehavior = suppressErrors ? SuppressErrorBehavior.AlwaysSuppress : SuppressErrorBehavior.Default
			};

			if (deployAsAsset)
			{
				// a project deployed as an asset carries the version and history of its asset settings
				var settings = mAssetSettingsService.GetSettings(projectId, true);
				deployInfo.DeploymentVersion = new Version(settings.Version);
				if (settings.BasedOnVersion != null)
				{
					deployInfo.BasedOnVersion = new Version(settings.BasedOnVersion);
				}

				deployInfo.VersionHistory = new List<Version>();
				settings.VersionHistory.ForEach(version => deployInfo.VersionHistory.Add(new Version(version)));
			}
			else
			{
				deployInfo.DeploymentVersion = mProjectSettingsService.GetSettingValue<Version>(ProjectSettingsConsts.DEPLOYMENT_VERSION);
			}

			try
			{
				if (!mPackageBuilder.CreatePackage(fileName, deployInfo, mDeploymentFileResolver, out errorMessage))
				{
					return false;
				}

				if (deployAsAsset)
				{
					foreach (var assetFinalizer in mAssetFinalizerManager.GetFinalizers(PackageType.ProjectAsset))
					{
						assetFinalizer.FinalizeAsset(new ComponentIdentity(projectId));
					}
				}

				createdPackageFileName = fileName;
				return true;
			}
			catch (Exception e)
			{
				errorMessage = "Error creating deployment: '" + fileName + "'. " + e.Message;
				mLogger.LogError<DeploymentCreator>(StudioLoggerConsts.DEPLOYMENT, e, errorMessage);
				return false;
			}
		}
	}
}
