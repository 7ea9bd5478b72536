using System.Collections.Generic;
using System.Linq;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Exports;

namespace Torrovio.Deployment.Design.Services;

/// <summary>
/// The directory file collector of the project's directories: the files on disk (asset packages
/// left out) and the files of the assets under the path, both filtered by the patterns.
/// </summary>
[Service(typeof(IProjectDirectoryFileCollector), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
public class ProjectDirectoryFileCollector : IProjectDirectoryFileCollector, IDirectoryFileCollector
{
	private readonly IAssetManager mAssetManager;
	private readonly IOriginalServiceProvider mOriginalServiceProvider;
	private readonly IFileMatcher mFileMatcher;
	private IDirectoryFileCollector mOriginalDirectoryFileCollector;

	public ProjectDirectoryFileCollector(IAssetManager assetManager, IOriginalServiceProvider originalServiceProvider, IFileMatcher fileMatcher)
	{
		mAssetManager = assetManager;
		mOriginalServiceProvider = originalServiceProvider;
		mFileMatcher = fileMatcher;
	}

	public IEnumerable<string> GetFiles(string path, IEnumerable<string> excludePatterns, IEnumerable<string> includePatterns)
	{
		IEnumerable<string> files = GetCoreDirectoryFileCollector().GetFiles(path, excludePatterns, includePatterns)
			.Where(f => !mAssetManager.IsAssetPackage(f));
		IEnumerable<string> assetFiles = mFileMatcher.GetMatchedFiles(path, mAssetManager.GetFiles(path, recursive: true), excludePatterns, includePatterns);
		return files.Union(assetFiles);
	}

	private IDirectoryFileCollector GetCoreDirectoryFileCollector()
	{
		return mOriginalDirectoryFileCollector ?? (mOriginalDirectoryFileCollector = mOriginalServiceProvider.GetInstance<IDirectoryFileCollector>());
	}
}
