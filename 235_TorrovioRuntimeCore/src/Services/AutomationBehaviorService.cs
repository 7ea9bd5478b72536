/*
 * Decides whether an automator's errors are suppressed, letting the package manifest setting
 * override the automator's own flag.
 */
using System;
using RaltaRix.Automation;
using Torrovio.Deployment;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Runtime.Core.Services;

[Service(typeof(IAutomationBehaviorService), ServiceType.Replaceable, SupportedContainers.RobotPackage)]
public class AutomationBehaviorService(IRuntimePackage runtimePackage) : IAutomationBehaviorService
{
	private readonly IRuntimePackage mRuntimePackage = runtimePackage;

	public bool ShouldSuppressErrors(IAutomator automator)
	{
		if (automator == null)
		{
			throw new ArgumentNullException("automator");
		}
		PackageManifest manifest = mRuntimePackage.GetManifest(throwIfNotFound: false);
		// A missing manifest or a Default setting falls back to the automator; any other setting
		// suppresses only when it is AlwaysSuppress.
		if (manifest != null && manifest.SuppressErrorBehavior != SuppressErrorBehavior.Default)
		{
			return manifest.SuppressErrorBehavior == SuppressErrorBehavior.AlwaysSuppress;
		}
		return automator.SuppressErrors;
	}
}
