using System;
using Torrovio.Deployment.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Deployment.Design.Services
{
	/// <summary>
	/// Builds a deployment package: opens a package creator for the output file and lets every contributor add its
	/// files, as the file resolver finds them; the package is written when the creator is closed.
	/// </summary>
	[Service(typeof(IPackageBuilder), ServiceType.Singleton, SupportedContainers.Design | SupportedContainers.Studio)]
	public class PackageBuilder : IPackageBuilder
	{
		readonly IPackageCreatorFactory mPackageCreatorFactory;
		readonly IDeploymentContributorManager mContributorManager;
		readonly ILogger mLogger;

		public PackageBuilder(IPackageCreatorFactory packageCreatorFactory, IDeploymentContributorManager contributorManager, ILogger logger)
		{
			mPackageCreatorFactory = packageCreatorFactory;
			mContributorManager = contributorManager;
			mLogger = logger;
		}

		public bool CreatePackage(string outputFile, DeploymentInfo deployInfo, IDeploymentFileResolver deploymentFileResolver, out string errorMessage)
		{
			if (string.IsNullOrWhiteSpace(outputFile))
			{
				throw new ArgumentNullException(nameof(outputFile));
			}

			if (deployInfo == null)
			{
				throw new ArgumentNullException(nameof(deployInfo));
			}

			if (deploymentFileResolver == null)
			{
				throw new ArgumentNullException(nameof(deploymentFileResolver));
			}

			errorMessage = null;
			try
			{
				using (var packageCreator = mPackageCreatorFactory.GetCreator(outputFile, deployInfo))
				{
					foreach (var contributor in mContributorManager.GetContributors())
					{
						contributor.AddFiles(packageCreator, deploymentFileResolver);
					}
				}

				mLogger.LogInformation<PackageBuilder>(StudioLoggerConsts.DEPLOYMENT, $"Deployment package created: '{outputFile}'.");
				return true;
			}
			catch (Exception e)
			{
				errorMessage = $"Error creating deployment package '{outputFile}'. {e.Message}";
				mLogger.LogError<PackageBuilder>(StudioLoggerConsts.DEPLOYMENT, e, errorMessage);
				return false;
			}
		}
	}
}
