/*
 * Finds the design components of the loaded package that have assisted sign-on enabled, and reads
 * typed properties from them. Both methods go through the component info service. The package is
 * fetched from the DI provider on each call, so results follow whichever package that container
 * holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.ApplicationFramework.AssistedSignOn;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Deployment;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Runtime.Core.Services;

[Service(typeof(IAssistedSignOnDesignComponentResolver), ServiceType.Replaceable, SupportedContainers.RobotPackage)]
public class AssistedSignOnDesignComponentResolver(IDIProvider diProvider, IComponentInfoService componentInfoService, ILogger logger) : IAssistedSignOnDesignComponentResolver
{
	private readonly IDIProvider mDiProvider = diProvider;

	private readonly IComponentInfoService mComponentInfoService = componentInfoService;

	private readonly ILogger mLogger = logger;

	public IEnumerable<IDesignComponent> GetAsoEnabledDesignComponents()
	{
		IRuntimePackage runtimePackage = mDiProvider.GetInstance<IRuntimePackage>();
		PackageManifest manifest = runtimePackage.GetManifest(throwIfNotFound: true);
		// The query is lazy: the filter, the logging and the component lookup run again each time
		// the result is enumerated, and files bound to a context are skipped.
		return manifest.Files.Where((FileManifest f) => f.IsAsoEnabled && string.IsNullOrEmpty(f.ContextId)).Select(delegate(FileManifest f)
		{
			mLogger.LogInformation<AssistedSignOnDesignComponentResolver>(RuntimeLoggerConsts.RUNTIME, "File '" + f.Id + "' is ASO enabled.");
			return mComponentInfoService.GetDesignComponent(new ComponentIdentity(f.Id));
		});
	}

	public T GetDesignComponentProperty<T>(IDesignComponent designComponent, string propertyName)
	{
		if (designComponent == null)
		{
			throw new ArgumentNullException("designComponent");
		}
		// Whitespace-only names are rejected the same way as null ones, both with
		// ArgumentNullException.
		if (string.IsNullOrWhiteSpace(propertyName))
		{
			throw new ArgumentNullException("propertyName");
		}
		return mComponentInfoService.GetPropertyValue<T>(designComponent, propertyName);
	}
}
