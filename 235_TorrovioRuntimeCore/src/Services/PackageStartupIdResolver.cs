/*
 * Picks which files of a package start up, returned as component identities, either for the
 * package itself or for one context. Results are built eagerly as lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Deployment;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Settings;

namespace Torrovio.Runtime.Core.Services;

[Service(typeof(IPackageStartupIdResolver), ServiceType.GloballyShared, SupportedContainers.RobotPackage | SupportedContainers.Robotic)]
public class PackageStartupIdResolver(IProjectSettingsService projectSettingsService) : IPackageStartupIdResolver
{
	private readonly IProjectSettingsService mProjectSettingsService = projectSettingsService;

	public IEnumerable<ComponentIdentity> GetStartupIds(IRuntimePackage package)
	{
		return GetStartupIds(package, null);
	}

	public IEnumerable<ComponentIdentity> GetStartupIds(IRuntimePackage package, string contextId)
	{
		if (package == null)
		{
			throw new ArgumentNullException("package");
		}
		PackageManifest manifest = package.GetManifest(throwIfNotFound: true);
		if (string.IsNullOrEmpty(contextId))
		{
			// Without a context the result is files with no context that are marked as startup,
			// plus every ProjectPackage file whatever its context or startup flag.
			return (from f in manifest.Files
				where (string.IsNullOrEmpty(f.ContextId) && f.IsStartupFile) || f.FileType == PackageFileType.ProjectPackage
				select new ComponentIdentity(f.Id)).ToList();
		}
		// When the project forces context preload, every file of the context starts and the
		// startup flag is ignored; otherwise only that context's startup files do.
		if (mProjectSettingsService.GetSettingValue<bool>(ProjectSettingsConsts.CONTEXT_FORCE_PRELOAD))
		{
			return (from f in manifest.Files
				where contextId == f.ContextId
				select new ComponentIdentity(f.Id)).ToList();
		}
		return (from f in manifest.Files
			where contextId == f.ContextId && f.IsStartupFile
			select new ComponentIdentity(f.Id)).ToList();
	}
}
