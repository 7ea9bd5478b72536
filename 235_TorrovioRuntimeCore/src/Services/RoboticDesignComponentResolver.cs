/*
 * Finds the adapter design components in the loaded package that belong to no context, and returns
 * them through the component info service. The package is fetched from the DI provider on each
 * call.
 */
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Deployment;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Runtime.Core.Services;

[Service(typeof(IRoboticDesignComponentResolver), ServiceType.Replaceable, SupportedContainers.RobotPackage)]
public class RoboticDesignComponentResolver(IDIProvider diProvider, ILogger logger, IComponentInfoService componentInfoService) : IRoboticDesignComponentResolver
{
	private readonly IDIProvider mDiProvider = diProvider;

	private readonly ILogger mLogger = logger;

	private readonly IComponentInfoService mComponentInfoService = componentInfoService;

	public IEnumerable<IDesignComponent> GetRoboticDesignComponents()
	{
		IRuntimePackage runtimePackage = mDiProvider.GetInstance<IRuntimePackage>();
		PackageManifest manifest = runtimePackage.GetManifest(throwIfNotFound: true);
		// The conditions short-circuit in order, so the adapter-kind check runs for every
		// DesignComponent file, context-bound ones included; the query is lazy and repeats its
		// logging and lookups on each enumeration.
		return manifest.Files.Where((FileManifest f) => f.FileType == PackageFileType.DesignComponent && mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(f.Id), DesignComponentKind.Adapter) && string.IsNullOrEmpty(f.ContextId)).Select(delegate(FileManifest f)
		{
			mLogger.LogInformation<RoboticDesignComponentResolver>(RuntimeLoggerConsts.RUNTIME, $"File '{f.Id}' is 'IRoboticComponent'.");
			return mComponentInfoService.GetDesignComponent(new ComponentIdentity(f.Id));
		});
	}
}
