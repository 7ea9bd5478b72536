/*
 * Adds the files of a UI folder to a deployment package when three things hold: the project's
 * AgileDesktop setting is true, the controller reports the feature available, and the search-path
 * service yields a directory that exists. AddFiles walks that directory tree through the injected
 * directory service. Each file is stored under the part of its path that starts at the
 * AgileDesktop folder. Image and font files are marked binary and all others text. Asset
 * deployments skip the whole step.
 */
using System;
using System.IO;
using Torrovio.Core.Services;
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Settings;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;

namespace Torrovio.Deployment.Design.Contributors;

[Service(typeof(IAgileDesktopContributor), ServiceType.Transient, SupportedContainers.Studio)]
public class AgileDesktopContributor : BaseContributor, IAgileDesktopContributor, IDeploymentContributor
{
	/// <summary>
	/// Used here as the project setting key; the folder segment matched in AddFiles is a separate
	/// literal with a trailing backslash.
	/// </summary>
	private const string AGILE_DESKTOP = "AgileDesktop";

	private readonly IProjectSettingsService mProjectSettingsService;

	private readonly IDirectoryService mDirectoryService;

	private readonly IAgileDesktopSearchPathService mAgileDesktopSearchPathService;

	private readonly IAgileDesktopController mAgileDesktopController;

	public AgileDesktopContributor(IDeploymentContributorManager contributorManager, IProjectSettingsService projectSettingsService, IDirectoryService directoryService, IAgileDesktopSearchPathService agileDesktopSearchPathService, IAgileDesktopController agileDesktopController)
		: base(contributorManager)
	{
		mProjectSettingsService = projectSettingsService;
		mDirectoryService = directoryService;
		mAgileDesktopSearchPathService = agileDesktopSearchPathService;
		mAgileDesktopController = agileDesktopController;
	}

	public override void AddFiles(IPackageCreator packageCreator, IDeploymentFileResolver deploymentFileResolver)
	{
		void AddFilesRecursive(string folder)
		{
			foreach (string file in mDirectoryService.GetFilesInDirectory(folder))
			{
				// Example: a file at C:\UI\AgileDesktop\css\site.css is stored as
				// AgileDesktop\css\site.css. The match is case-sensitive and needs a backslash
				// separator, and files without it are left out.
				int index = file.IndexOf("AgileDesktop\\");
				if (index >= 0)
				{
					string relativePath = file.Substring(index);
					PackageFileType fileType = GetPackageFileType(Path.GetExtension(file));
					packageCreator.AddFile(file, relativePath, relativePath, fileType, null, null);
				}
			}
			foreach (string subfolder in mDirectoryService.GetDirectoriesInDirectory(folder))
			{
				AddFilesRecursive(subfolder);
			}
		}
		// The extension is lowercased first, so .PNG counts as binary; any other extension,
		// including an empty one, yields Text.
		PackageFileType GetPackageFileType(string extension)
		{
			string lowerExtension = extension.ToLower();
			if (lowerExtension == ".png" || lowerExtension == ".jpg" || lowerExtension == ".eot" || lowerExtension == ".ttf" || lowerExtension == ".woff" || lowerExtension == ".otf")
			{
				return PackageFileType.Binary;
			}
			return PackageFileType.Text;
		}
		if (packageCreator == null)
		{
			throw new ArgumentNullException("packageCreator");
		}
		if (deploymentFileResolver == null)
		{
			throw new ArgumentNullException("deploymentFileResolver");
		}
		if (!deploymentFileResolver.IsAssetDeployment)
		{
			// HasSetting is checked first, so GetSettingValue is read only for a key that exists.
			bool agileDesktopEnabled = mProjectSettingsService.HasSetting(AGILE_DESKTOP) && mProjectSettingsService.GetSettingValue<bool>(AGILE_DESKTOP);
			// Short-circuit order matters: directory is filled only once the earlier checks pass,
			// and DirectoryExists runs only when GetUIFileDirectory returned true.
			if (agileDesktopEnabled && mAgileDesktopController.IsAgileDesktopAvailable && mAgileDesktopSearchPathService.GetUIFileDirectory(out var directory) && mDirectoryService.DirectoryExists(directory))
			{
				AddFilesRecursive(directory);
			}
		}
	}
}
