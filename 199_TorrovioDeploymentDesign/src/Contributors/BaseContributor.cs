/*
 * Base for deployment contributors. Initialize, run at startup, registers the instance with the
 * contributor manager, and each subclass supplies AddFiles to put its files into a package. A
 * contributor whose Initialize never runs is never registered.
 */
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Deployment.Design.Contributors;

public abstract class BaseContributor : IDeploymentContributor, IStartupInitialization
{
	private readonly IDeploymentContributorManager mContributorManager;

	protected BaseContributor(IDeploymentContributorManager contributorManager)
	{
		mContributorManager = contributorManager;
	}

	public void Initialize()
	{
		mContributorManager.RegisterContributor(this);
	}

	public abstract void AddFiles(IPackageCreator packageCreator, IDeploymentFileResolver deploymentFileResolver);
}
