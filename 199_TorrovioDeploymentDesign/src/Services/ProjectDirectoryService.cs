/*
 * Presents project directories as a merge of the real file system and the asset manager's package
 * contents. Listings combine results from a lazily resolved core directory service with the asset
 * manager's own listing. Move, rename and copy refuse a source inside an asset, log an error and
 * return false. Deletion and existence checks treat the top assets folder differently from
 * directories inside assets. Every path argument is checked for null or empty before any work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Exports;

namespace Torrovio.Deployment.Design.Services;

[Service(typeof(IProjectDirectoryService), ServiceType.Singleton, SupportedContainers.Studio)]
public class ProjectDirectoryService : IProjectDirectoryService, IDirectoryService
{
	private readonly IAssetManager mAssetManager;
	private readonly IOriginalServiceProvider mOriginalServiceProvider;
	private readonly ILogger mLogger;
	/// <summary>
	/// Filled on first use by GetCoreDirectoryService and reused afterwards.
	/// </summary>
	private IDirectoryService mOriginalDirectoryService;

	public ProjectDirectoryService(IAssetManager assetManager, IOriginalServiceProvider originalServiceProvider, ILogger logger)
	{
		mAssetManager = assetManager;
		mOriginalServiceProvider = originalServiceProvider;
		mLogger = logger;
	}

	public IEnumerable<string> GetFiles(string directory)
	{
		return GetFiles(directory, recursive: false);
	}

	public IEnumerable<string> GetFiles(string directory, bool recursive)
	{
		return GetFiles(directory, "*.*", recursive);
	}

	public IEnumerable<string> GetFiles(string directory, string searchPattern, bool recursive)
	{
		if (string.IsNullOrEmpty(directory))
		{
			throw new ArgumentNullException("directory");
		}
		// Starts empty, so a directory that exists only inside an asset still returns the asset
		// manager's files.
		IEnumerable<string> enumerable = Array.Empty<string>();
		if (GetCoreDirectoryService().DirectoryExists(directory))
		{
			enumerable = GetCoreDirectoryService().GetFiles(directory, searchPattern, recursive);
			// Asset package files on disk are hidden here because their contents come from the
			// asset manager below. The filter runs when the result is enumerated, not when the
			// method returns.
			enumerable = enumerable.Where((string f) => !mAssetManager.IsAssetPackage(f));
		}
		IEnumerable<string> second = mAssetManager.GetFiles(directory, recursive);
		// Union drops duplicates with the default case-sensitive string comparison, so a path
		// reported by both sources appears once.
		return enumerable.Union(second);
	}

	public IEnumerable<string> GetFilesInDirectory(string path)
	{
		return GetFiles(path);
	}

	public IEnumerable<string> GetFilesInDirectory(string path, string searchPattern)
	{
		return GetFiles(path, searchPattern, recursive: false);
	}

	public IEnumerable<string> GetFilesInDirectory(string path, string searchPattern, SearchOption searchOption)
	{
		// Only AllDirectories maps to a recursive search; TopDirectoryOnly is non-recursive.
		return GetFiles(path, searchPattern, searchOption == SearchOption.AllDirectories);
	}

	public IEnumerable<string> GetDirectoriesInDirectory(string path)
	{
		return GetDirectoriesInDirectory(path, "*.*");
	}

	public IEnumerable<string> GetDirectoriesInDirectory(string path, string searchPattern)
	{
		return GetDirectoriesInDirectory(path, searchPattern, recursive: false);
	}

	public IEnumerable<string> GetDirectoriesInDirectory(string path, string searchPattern, bool recursive)
	{
		if (string.IsNullOrEmpty(path))
		{
			throw new ArgumentNullException("path");
		}
		IEnumerable<string> enumerable = Array.Empty<string>();
		if (GetCoreDirectoryService().DirectoryExists(path))
		{
			enumerable = GetCoreDirectoryService().GetDirectoriesInDirectory(path, searchPattern, recursive);
		}
		// The search pattern is not passed to the asset manager, so it filters only the disk part
		// of the result.
		IEnumerable<string> second = mAssetManager.GetDirectoriesInDirectory(path, recursive);
		return enumerable.Union(second);
	}

	public bool CreateDirectory(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			throw new ArgumentNullException("path");
		}
		return GetCoreDirectoryService().CreateDirectory(path);
	}

	public bool DeleteDirectory(string path)
	{
		return DeleteDirectory(path, recycle: false);
	}

	public bool DeleteDirectory(string path, bool recycle)
	{
		return DeleteDirectory(path, recycle, throwIfNotEmpty: false);
	}

	public bool DeleteDirectory(string path, bool recycle, bool throwIfNotEmpty)
	{
		if (string.IsNullOrEmpty(path))
		{
			throw new ArgumentNullException("path");
		}
		// A directory inside an asset is removed with DeleteAsset and reported deleted without
		// touching disk. The assets folder itself, matched case-insensitively, must first be
		// removed by DeleteAssetDirectory, and only if that succeeds is the disk folder deleted
		// too.
		if (mAssetManager.IsAssetDirectory(path))
		{
			if (!mAssetManager.GetAssetsFolder().Equals(path, StringComparison.OrdinalIgnoreCase))
			{
				mAssetManager.DeleteAsset(path);
				return true;
			}
			if (!mAssetManager.DeleteAssetDirectory(path))
			{
				return false;
			}
		}
		return GetCoreDirectoryService().DeleteDirectory(path, recycle, throwIfNotEmpty);
	}

	public bool DirectoryExists(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			throw new ArgumentNullException("path");
		}
		// A directory inside an asset counts as existing even when absent on disk; the assets
		// folder itself falls through to the disk check.
		if (mAssetManager.IsAssetDirectory(path) && !mAssetManager.IsAssetsFolder(path))
		{
			return true;
		}
		return GetCoreDirectoryService().DirectoryExists(path);
	}

	public string GetParentDirectory(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			throw new ArgumentNullException("path");
		}
		return GetCoreDirectoryService().GetParentDirectory(path);
	}

	public bool MoveDirectory(string sourcePath, string destinationPath)
	{
		if (string.IsNullOrEmpty(sourcePath))
		{
			throw new ArgumentNullException("sourcePath");
		}
		if (string.IsNullOrEmpty(destinationPath))
		{
			throw new ArgumentNullException("destinationPath");
		}
		// Directories inside assets are read-only, so the move is logged and refused before
		// reaching disk.
		if (mAssetManager.IsAssetDirectory(sourcePath))
		{
			mLogger.LogError<ProjectDirectoryService>(StudioLoggerConsts.DESIGN, "Cannot move directory in an read-only asset. Directory: '" + sourcePath + "'");
			return false;
		}
		return GetCoreDirectoryService().MoveDirectory(sourcePath, destinationPath);
	}

	public bool RenameDirectory(string directoryPath, string newName, out string message)
	{
		if (string.IsNullOrEmpty(directoryPath))
		{
			throw new ArgumentNullException("directoryPath");
		}
		if (string.IsNullOrEmpty(newName))
		{
			throw new ArgumentNullException("newName");
		}
		// Same read-only rule as MoveDirectory; here the refusal text is also returned through
		// message.
		if (mAssetManager.IsAssetDirectory(directoryPath))
		{
			message = "Cannot rename a directory in a read-only asset. Directory: '" + directoryPath + "'";
			mLogger.LogError<ProjectDirectoryService>(StudioLoggerConsts.DESIGN, message);
			return false;
		}
		return GetCoreDirectoryService().RenameDirectory(directoryPath, newName, out message);
	}

	public bool CopyDirectory(string sourcePath, string destinationPath, out string message)
	{
		return CopyDirectory(sourcePath, destinationPath, overwriteDestination: false, out message);
	}

	public bool CopyDirectory(string sourcePath, string destinationPath, bool overwriteDestination, out string message)
	{
		if (string.IsNullOrEmpty(sourcePath))
		{
			throw new ArgumentNullException("sourcePath");
		}
		if (string.IsNullOrEmpty(destinationPath))
		{
			throw new ArgumentNullException("destinationPath");
		}
		// Only the source is checked, so copying from disk into an asset directory is passed on
		// unchanged.
		if (mAssetManager.IsAssetDirectory(sourcePath))
		{
			message = "Cannot copy a directory in a read-only asset. Directory: '" + sourcePath + "'";
			mLogger.LogError<ProjectDirectoryService>(StudioLoggerConsts.DESIGN, message);
			return false;
		}
		return GetCoreDirectoryService().CopyDirectory(sourcePath, destinationPath, overwriteDestination, out message);
	}

	public bool IsFileUnderDirectory(string filePath, string directory)
	{
		if (string.IsNullOrEmpty(filePath))
		{
			throw new ArgumentNullException("filePath");
		}
		if (string.IsNullOrEmpty(directory))
		{
			throw new ArgumentNullException("directory");
		}
		return GetCoreDirectoryService().IsFileUnderDirectory(filePath, directory);
	}

	/// <summary>
	/// Resolved from mOriginalServiceProvider on the first call and cached in the field; every disk
	/// operation in this class goes through here.
	/// </summary>
	private IDirectoryService GetCoreDirectoryService()
	{
		return mOriginalDirectoryService ?? (mOriginalDirectoryService = mOriginalServiceProvider.GetInstance<IDirectoryService>());
	}
}
