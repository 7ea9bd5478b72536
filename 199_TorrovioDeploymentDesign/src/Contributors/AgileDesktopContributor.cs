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
			foreach (string item in mDirectoryService.GetFilesInDirectory(folder))
			{
				int num = item.IndexOf("AgileDesktop\\");
				if (num >= 0)
				{
					string text = item.Substring(num);
					PackageFileType fileType = GetPackageFileType(Path.GetExtension(item));
					packageCreator.AddFile(item, text, text, fileType, null, null);
				}
			}
			foreach (string item2 in mDirectoryService.GetDirectoriesInDirectory(folder))
			{
				AddFilesRecursive(item2);
			}
		}
		PackageFileType GetPackageFileType(string extension)
		{
			string a = extension.ToLower();
			if (a == ".png" || a == ".jpg" || a == ".eot" || a == ".ttf" || a == ".woff" || a == ".otf")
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
			bool flag = mProjectSettingsService.HasSetting(AGILE_DESKTOP) && mProjectSettingsService.GetSettingValue<bool>(AGILE_DESKTOP);
			if (flag && mAgileDesktopController.IsAgileDesktopAvailable && mAgileDesktopSearchPathService.GetUIFileDirectory(out var directory) && mDirectoryService.DirectoryExists(directory))
			{
				AddFilesRecursive(directory);
			}
		}
	}
}
