/*
 * Forwards every directory operation unchanged to whichever directory service is current. Before
 * Initialize that is the instance from the original service provider, which comes from a separate
 * container. After Initialize it is the project directory service from the main container. The
 * registration service calls Initialize only after the containers are loaded, so calls made during
 * setup go to the fallback.
 */
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using System.Collections.Generic;
using System.IO;

namespace Torrovio.ProjectAnalyzer.Services
{
	public class ProjectAnalyzerDirectoryService : IProjectAnalyzerDirectoryService
	{
		/// <summary>
		/// The main container is kept so that Initialize can resolve the project service later
		/// instead of in the constructor.
		/// </summary>
		private readonly IDIProvider mDiProvider;
		/// <summary>
		/// Fallback from the separate container of ProjectAnalyzerOriginalServiceProvider, resolved
		/// in the constructor and never replaced.
		/// </summary>
		private readonly IDirectoryService mDirectoryService;
		/// <summary>
		/// Not readonly because it is assigned after construction. It stays null until Initialize.
		/// </summary>
		private IProjectDirectoryService mProjectDirectoryService;

		public ProjectAnalyzerDirectoryService(IDIProvider diProvider, IOriginalServiceProvider originalServiceProvider)
		{
			mDiProvider = diProvider;
			mDirectoryService = originalServiceProvider.GetInstance<IDirectoryService>();
		}

		/// <summary>
		/// Calling this again re-resolves and replaces the project service. If resolution yields
		/// null, calls keep going to the fallback.
		/// </summary>
		public void Initialize()
		{
			mProjectDirectoryService = mDiProvider.GetInstance<IProjectDirectoryService>();
		}

		/// <summary>
		/// This and every public member below pass their arguments and out values through as they
		/// are, with no checks, catches or changes.
		/// </summary>
		public IEnumerable<string> GetFiles(string directory)
		{
			return GetService().GetFiles(directory);
		}

		public IEnumerable<string> GetFiles(string directory, bool recursive)
		{
			return GetService().GetFiles(directory, recursive);
		}

		public IEnumerable<string> GetFiles(string directory, string searchPattern, bool recursive)
		{
			return GetService().GetFiles(directory, searchPattern, recursive);
		}

		public bool CreateDirectory(string path)
		{
			return GetService().CreateDirectory(path);
		}

		public bool DeleteDirectory(string path)
		{
			return GetService().DeleteDirectory(path);
		}

		public bool DeleteDirectory(string path, bool recycle)
		{
			return GetService().DeleteDirectory(path, recycle);
		}

		public bool DeleteDirectory(string path, bool recycle, bool throwIfNotEmpty)
		{
			return GetService().DeleteDirectory(path, recycle, throwIfNotEmpty);
		}

		public bool DirectoryExists(string path)
		{
			return GetService().DirectoryExists(path);
		}

		public IEnumerable<string> GetDirectoriesInDirectory(string path)
		{
			return GetService().GetDirectoriesInDirectory(path);
		}

		public IEnumerable<string> GetDirectoriesInDirectory(string path, string searchPattern)
		{
			return GetService().GetDirectoriesInDirectory(path, searchPattern);
		}

		public IEnumerable<string> GetDirectoriesInDirectory(string path, string searchPattern, bool recursive)
		{
			return GetService().GetDirectoriesInDirectory(path, searchPattern, recursive);
		}

		public IEnumerable<string> GetFilesInDirectory(string path)
		{
			return GetService().GetFilesInDirectory(path);
		}

		public IEnumerable<string> GetFilesInDirectory(string path, string searchPattern)
		{
			return GetService().GetFilesInDirectory(path, searchPattern);
		}

		public IEnumerable<string> GetFilesInDirectory(string path, string searchPattern, SearchOption searchOption)
		{
			return GetService().GetFilesInDirectory(path, searchPattern, searchOption);
		}

		public string GetParentDirectory(string path)
		{
			return GetService().GetParentDirectory(path);
		}

		public bool MoveDirectory(string sourcePath, string destinationPath)
		{
			return GetService().MoveDirectory(sourcePath, destinationPath);
		}

		/// <summary>
		/// The out message is whatever the current service sets, with no change here.
		/// </summary>
		public bool RenameDirectory(string directoryPath, string newName, out string message)
		{
			return GetService().RenameDirectory(directoryPath, newName, out message);
		}

		public bool CopyDirectory(string sourcePath, string destinationPath, out string message)
		{
			return GetService().CopyDirectory(sourcePath, destinationPath, out message);
		}

		public bool CopyDirectory(string sourcePath, string destinationPath, bool overwriteDestination, out string message)
		{
			return GetService().CopyDirectory(sourcePath, destinationPath, overwriteDestination, out message);
		}

		public bool IsFileUnderDirectory(string filePath, string directory)
		{
			return GetService().IsFileUnderDirectory(filePath, directory);
		}

		/// <summary>
		/// The service is chosen on each call, so results before and after Initialize can come from
		/// different services.
		/// </summary>
		private IDirectoryService GetService()
		{
			return (IDirectoryService)mProjectDirectoryService ?? mDirectoryService;
		}
	}
}
