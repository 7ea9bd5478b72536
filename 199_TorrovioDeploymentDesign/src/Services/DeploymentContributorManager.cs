using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Deployment.Design.Contributors;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Deployment.Design.Services
{
	/// <summary>
	/// Holds the contributors that add their files to a deployment package. A contributor registers itself when it is
	/// initialized; the contributors are transient services, so those the container holds are made and initialized here
	/// when they are first asked for, in the order their files go into the package.
	/// </summary>
	[Service(typeof(IDeploymentContributorManager), ServiceType.Singleton, SupportedContainers.Design | SupportedContainers.Studio)]
	public class DeploymentContributorManager : IDeploymentContributorManager
	{
		private static readonly Type[] ContributorTypes =
		{
			typeof(IDesignComponentContributor),
			typeof(INonDesignComponentContributor),
			typeof(IProjectSettingsContributor),
			typeof(IProjectAssemblyReferenceContributor),
			typeof(IScriptContributor),
			typeof(IResourceContributor),
			typeof(IMessageManifestContributor),
			typeof(IInteractionXmlContributor),
			typeof(IProjectAssetContributor),
			typeof(IMiscellaneousContributor),
			typeof(IXrayContributor),
			typeof(IAgileDesktopContributor),
		};

		readonly List<IDeploymentContributor> mContributors = new List<IDeploymentContributor>();
		readonly object mLock = new object();
		readonly IDIContainer mDIContainer;
		bool mContributorsCreated;

		public DeploymentContributorManager(IDIContainer diContainer)
		{
			mDIContainer = diContainer;
		}

		public void RegisterContributor(IDeploymentContributor contributor)
		{
			if (contributor == null)
			{
				throw new ArgumentNullException(nameof(contributor));
			}

			lock (mLock)
			{
				if (!mContributors.Contains(contributor))
				{
					mContributors.Add(contributor);
				}
			}
		}

		public IEnumerable<IDeploymentContributor> GetContributors()
		{
			lock (mLock)
			{
				if (!mContributorsCreated)
				{
					mContributorsCreated = true;
					foreach (var type in ContributorTypes.Where(t => mDIContainer.IsAdded(t)))
					{
						(mDIContainer.GetInstance(type) as IStartupInitialization)?.Initialize();
					}
				}

				return mContributors.ToList();
			}
		}
	}
}
