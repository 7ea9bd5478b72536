/*
 * Gives file operations over the project that also see files inside asset packages. Reads and
 * existence checks try the core file service first and fall back to the asset manager. Copy, move,
 * delete and write refuse asset items, log an error and leave them untouched. Path helpers,
 * searches and creation pass straight to the core service, which is resolved once on first use.
 * Null or empty path arguments throw ArgumentNullException before anything else.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Exports;

namespace Torrovio.Deployment.Design.Services;

[Service(typeof(IProjectFileService), ServiceType.Singleton, SupportedContainers.Studio)]
public class ProjectFileService : IProjectFileService, IFileService
{
	private readonly IAssetManager mAssetManager;
	private readonly IOriginalServiceProvider mOriginalServiceProvider;
	private readonly ILogger mLogger;
	/// <summary>
	/// Filled on first use by GetOriginalFileService and reused afterwards.
	/// </summary>
	private IFileService mOriginalFileService;

	public ProjectFileService(IAssetManager assetManager, IOriginalServiceProvider originalServiceProvider, ILogger logger)
	{
		mAssetManager = assetManager;
		mOriginalServiceProvider = originalServiceProvider;
		mLogger = logger;
	}

	public bool CopyFile(string sourcePath, string destinationPath, bool overwriteDestination)
	{
		if (string.IsNullOrEmpty(sourcePath))
		{
			throw new ArgumentNullException("sourcePath");
		}
		if (string.IsNullOrEmpty(destinationPath))
		{
			throw new ArgumentNullException("destinationPath");
		}
		// Copying from an asset item is refused and returns false; the destination is not checked
		// against assets.
		if (mAssetManager.IsAssetItem(sourcePath))
		{
			mLogger.LogError<ProjectFileService>(StudioLoggerConsts.DESIGN, "Cannot copy file in an asset package. File: '" + sourcePath + "'");
			return false;
		}
		return GetOriginalFileService().CopyFile(sourcePath, destinationPath, overwriteDestination);
	}

	public bool CopyFile(string sourcePath, string destinationPath)
	{
		return CopyFile(sourcePath, destinationPath, overwriteDestination: false);
	}

	/// <summary>
	/// Overwrites by default; there is no asset check, so creation always goes to the core service.
	/// </summary>
	public bool CreateFile(string filePath, bool overwriteDestination = true)
	{
		if (string.IsNullOrEmpty(filePath))
		{
			throw new ArgumentNullException("filePath");
		}
		return GetOriginalFileService().CreateFile(filePath, overwriteDestination);
	}

	public bool DeleteFile(string filePath)
	{
		return DeleteFile(filePath, recycle: false);
	}

	public bool DeleteFile(string filePath, bool recycle)
	{
		if (string.IsNullOrEmpty(filePath))
		{
			throw new ArgumentNullException("filePath");
		}
		if (mAssetManager.IsAssetItem(filePath))
		{
			mLogger.LogError<ProjectFileService>(StudioLoggerConsts.DESIGN, "Cannot delete file in an asset package. File: '" + filePath + "'");
			return false;
		}
		return GetOriginalFileService().DeleteFile(filePath, recycle);
	}

	public bool FileExists(string filePath)
	{
		if (string.IsNullOrEmpty(filePath))
		{
			throw new ArgumentNullException("filePath");
		}
		// A disk file wins; otherwise the path exists only if the asset manager reports it as an
		// asset item.
		if (GetOriginalFileService().FileExists(filePath))
		{
			return true;
		}
		return mAssetManager.IsAssetItem(filePath);
	}

	public bool MoveFile(string sourcePath, string destinationPath)
	{
		string message;
		// This overload discards the failure message.
		return MoveFile(sourcePath, destinationPath, overwriteDestination: false, out message);
	}

	public bool MoveFile(string sourcePath, string destinationPath, bool overwriteDestination, out string message)
	{
		if (string.IsNullOrEmpty(sourcePath))
		{
			throw new ArgumentNullException("sourcePath");
		}
		if (string.IsNullOrEmpty(destinationPath))
		{
			throw new ArgumentNullException("destinationPath");
		}
		if (mAssetManager.IsAssetItem(sourcePath))
		{
			message = "Cannot move file in an asset package. File: '" + sourcePath + "'";
			mLogger.LogError<ProjectFileService>(StudioLoggerConsts.DESIGN, message);
			return false;
		}
		return GetOriginalFileService().MoveFile(sourcePath, destinationPath, overwriteDestination, out message);
	}

	/// <summary>
	/// No validation; the paths array is passed as given.
	/// </summary>
	public string CombinePaths(params string[] paths)
	{
		return GetOriginalFileService().CombinePaths(paths);
	}

	public string GetDirectoryName(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			throw new ArgumentNullException("path");
		}
		return GetOriginalFileService().GetDirectoryName(path);
	}

	public string GetFileExtension(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			throw new ArgumentNullException("path");
		}
		return GetOriginalFileService().GetFileExtension(path);
	}

	public string GetFileName(string filePath)
	{
		if (string.IsNullOrEmpty(filePath))
		{
			throw new ArgumentNullException("filePath");
		}
		return GetOriginalFileService().GetFileName(filePath);
	}

	public string GetFileNameWithoutExtension(string filePath)
	{
		if (string.IsNullOrEmpty(filePath))
		{
			throw new ArgumentNullException("filePath");
		}
		return GetOriginalFileService().GetFileNameWithoutExtension(filePath);
	}

	public string GetFullPath(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			throw new ArgumentNullException("path");
		}
		return GetOriginalFileService().GetFullPath(path);
	}

	public string ReadAllText(string filePath)
	{
		if (string.IsNullOrEmpty(filePath))
		{
			throw new ArgumentNullException("filePath");
		}
		// Disk first, then asset contents; null when the file is in neither.
		if (GetOriginalFileService().FileExists(filePath))
		{
			return GetOriginalFileService().ReadAllText(filePath);
		}
		if (mAssetManager.IsAssetItem(filePath))
		{
			return mAssetManager.ReadAllText(filePath);
		}
		return null;
	}

	public IEnumerable<string> ReadLines(string filePath)
	{
		if (string.IsNullOrEmpty(filePath))
		{
			throw new ArgumentNullException("filePath");
		}
		if (GetOriginalFileService().FileExists(filePath))
		{
			return GetOriginalFileService().ReadLines(filePath);
		}
		if (mAssetManager.IsAssetItem(filePath))
		{
			// Splits on each newline character separately and drops empty entries, so blank lines
			// are lost: with a CR LF newline, the text a, CR LF, CR LF, b yields just a and b.
			return mAssetManager.ReadAllText(filePath).Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		}
		// A missing file gives an empty sequence rather than null, unlike ReadAllText and
		// ReadAllBytes.
		return Array.Empty<string>();
	}

	public byte[] ReadAllBytes(string filePath)
	{
		if (string.IsNullOrEmpty(filePath))
		{
			throw new ArgumentNullException("filePath");
		}
		if (GetOriginalFileService().FileExists(filePath))
		{
			return GetOriginalFileService().ReadAllBytes(filePath);
		}
		if (mAssetManager.IsAssetItem(filePath))
		{
			return mAssetManager.ReadAllBytes(filePath);
		}
		return null;
	}

	public void WriteAllBytes(string filePath, byte[] contents)
	{
		if (string.IsNullOrEmpty(filePath))
		{
			throw new ArgumentNullException("filePath");
		}
		// A write to an asset item is logged under the ANALYSIS category and skipped; the call
		// returns normally without throwing.
		if (mAssetManager.IsAssetItem(filePath))
		{
			mLogger.LogError<ProjectFileService>(StudioLoggerConsts.ANALYSIS, "Cannot write to asset file. File: " + filePath);
		}
		else
		{
			GetOriginalFileService().WriteAllBytes(filePath, contents);
		}
	}

	public void WriteAllText(string filePath, string contents)
	{
		if (string.IsNullOrEmpty(filePath))
		{
			throw new ArgumentNullException("filePath");
		}
		if (mAssetManager.IsAssetItem(filePath))
		{
			// Same rule as WriteAllBytes: asset items are logged and left unchanged.
			mLogger.LogError<ProjectFileService>(StudioLoggerConsts.ANALYSIS, "Cannot write to asset file. File: " + filePath);
		}
		else
		{
			GetOriginalFileService().WriteAllText(filePath, contents);
		}
	}

	public string[] FindInFiles(string directoryPath, string containsText, bool ignoreCase, SearchOption searchType)
	{
		if (string.IsNullOrEmpty(directoryPath))
		{
			throw new ArgumentNullException("directoryPath");
		}
		if (string.IsNullOrEmpty(containsText))
		{
			throw new ArgumentNullException("containsText");
		}
		// Searches through the core file service only; the asset manager is not consulted.
		return GetOriginalFileService().FindInFiles(directoryPath, containsText, ignoreCase, searchType);
	}

	public string[] FindInFiles(string directoryPath, string containsText, bool ignoreCase, SearchOption searchType, params string[] fileWildcards)
	{
		if (string.IsNullOrEmpty(directoryPath))
		{
			throw new ArgumentNullException("directoryPath");
		}
		if (string.IsNullOrEmpty(containsText))
		{
			throw new ArgumentNullException("containsText");
		}
		return GetOriginalFileService().FindInFiles(directoryPath, containsText, ignoreCase, searchType, fileWildcards);
	}

	public bool IsFileReadOnly(string filePath)
	{
		if (string.IsNullOrEmpty(filePath))
		{
			throw new ArgumentNullException("filePath");
		}
		// Asset items always report read-only, whether or not a disk file exists at that path.
		if (mAssetManager.IsAssetItem(filePath))
		{
			return true;
		}
		return GetOriginalFileService().IsFileReadOnly(filePath);
	}

	public void MakeWritable(string filePath)
	{
		if (string.IsNullOrEmpty(filePath))
		{
			throw new ArgumentNullException("filePath");
		}
		// No asset check; the call goes to the core service for any path.
		GetOriginalFileService().MakeWritable(filePath);
	}

	public char[] GetInvalidPathChars()
	{
		return GetOriginalFileService().GetInvalidPathChars();
	}

	public char[] GetInvalidFileNameChars()
	{
		return GetOriginalFileService().GetInvalidFileNameChars();
	}

	/// <summary>
	/// Resolved from mOriginalServiceProvider on the first call and cached in the field.
	/// </summary>
	private IFileService GetOriginalFileService()
	{
		return mOriginalFileService ?? (mOriginalFileService = mOriginalServiceProvider.GetInstance<IFileService>());
	}
}
