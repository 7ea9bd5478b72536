/*
 * Forwards every directory operation to one of two directory services and returns that service's
 * result unchanged. The constructor fetches a fallback service from the original service provider.
 * Initialize then asks the DI provider for a project directory service. GetService picks the
 * target on each call, preferring the project service once it is non-null. So calls made before
 * Initialize, or after it returns null, go to the fallback, and later calls switch over without
 * any other state change.
 */
using System.Collections.Generic;
using System.IO;
using Torrovio.Shared;
using Torrovio.Studio.Exports;

namespace Torrovio.Studio.Workspace {
	public class WorkspaceDirectoryService : IWorkspaceDirectoryService {

		/// <summary>
		/// Only the fallback is resolved here; the project service is left null until Initialize
		/// runs.
		/// </summary>
		public WorkspaceDirectoryService (IOriginalServiceProvider originalServiceProvider, IDIProvider diProvider) {

			mDIProvider = diProvider;
			mDirectoryService = originalServiceProvider.GetInstance<IDirectoryService>();
		}

		/// <summary>
		/// Calling this again re-resolves and replaces the project service, so later calls go to
		/// whatever instance the DI provider returns at that time.
		/// </summary>
		public void Initialize () {
			
			mProjectDirectoryService = mDIProvider.GetInstance<IProjectDirectoryService>();
		}

		public IEnumerable<string> GetFiles (string directory) {

			return GetService().GetFiles(directory);
		}

		public IEnumerable<string> GetFiles (string directory, bool recursive) {

			return GetService().GetFiles(directory, recursive);
		}

		public IEnumerable<string> GetFiles (string directory, string searchPattern, bool recursive) {

			return GetService().GetFiles(directory, searchPattern, recursive);
		}

		public bool CreateDirectory (string path) {

			return GetService().CreateDirectory(path);
		}

		public bool DeleteDirectory (string path) {

			return GetService().DeleteDirectory(path);
		}

		public bool DeleteDirectory (string path, bool recycle) {

			return GetService().DeleteDirectory(path, recycle);
		}

		public bool DeleteDirectory (string path, bool recycle, bool throwIfNotEmpty) {

			return GetService().DeleteDirectory(path, recycle, throwIfNotEmpty);
		}

		public bool DirectoryExists (string path) {

			return GetService().DirectoryExists(path);
		}

		public IEnumerable<string> GetDirectoriesInDirectory (string path) {

			return GetService().GetDirectoriesInDirectory(path);
		}

		public IEnumerable<string> GetDirectoriesInDirectory (string path, string searchPattern) {

			return GetService().GetDirectoriesInDirectory(path, searchPattern);
		}

		public IEnumerable<string> GetDirectoriesInDirectory (string path, string searchPattern, bool recursive) {

			return GetService().GetDirectoriesInDirectory(path, searchPattern, recursive);
		}

		public IEnumerable<string> GetFilesInDirectory (string path) {

			return GetService().GetFilesInDirectory(path);
		}

		public IEnumerable<string> GetFilesInDirectory (string path, string searchPattern) {

			return GetService().GetFilesInDirectory(path, searchPattern);
		}

		public IEnumerable<string> GetFilesInDirectory (string path, string searchPattern, SearchOption searchOption) {

			return GetService().GetFilesInDirectory(path, searchPattern, searchOption);
		}

		public string GetParentDirectory (string path) {

			return GetService().GetParentDirectory(path);
		}

		public bool MoveDirectory (string sourcePath, string destinationPath) {

			return GetService().MoveDirectory(sourcePath, destinationPath);
		}

		/// <summary>
		/// The message out value comes straight from whichever service GetService picks, so its
		/// content depends on that service.
		/// </summary>
		public bool RenameDirectory (string directoryPath, string newName, out string message) {

			return GetService().RenameDirectory(directoryPath, newName, out message);
		}

		public bool CopyDirectory (string sourcePath, string destinationPath, out string message) {

			return GetService().CopyDirectory(sourcePath, destinationPath, out message);
		}

		public bool CopyDirectory (string sourcePath, string destinationPath, bool overwriteDestination, out string message) {

			return GetService().CopyDirectory(sourcePath, destinationPath, overwriteDestination, out message);
		}

		public bool IsFileUnderDirectory (string filePath, string directory) {

			return GetService().IsFileUnderDirectory(filePath, directory);
		}

		/// <summary>
		/// The null-coalescing choice is made per call: before Initialize, mProjectDirectoryService
		/// is null and mDirectoryService is returned; afterwards, a non-null project service wins.
		/// </summary>
		private IDirectoryService GetService () {

			return mProjectDirectoryService ?? mDirectoryService;
		}

		private readonly IDirectoryService mDirectoryService;
		private readonly IDIProvider mDIProvider;
		/// <summary>
		/// The only mutable field, written solely by Initialize; it holds an
		/// IProjectDirectoryService resolved as IDirectoryService.
		/// </summary>
		private IDirectoryService mProjectDirectoryService;
	}
}
