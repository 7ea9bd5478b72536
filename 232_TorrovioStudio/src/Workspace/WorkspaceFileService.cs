/*
 * Forwards every file and path operation to one of two file services and returns their results
 * unchanged. The constructor takes a fallback file service from the original service provider.
 * Initialize later fetches a project file service from the DI provider. GetService chooses per
 * call, using the project service whenever it is non-null, so the same method can reach different
 * back ends before and after Initialize. Path helpers such as CombinePaths and GetFileName are
 * routed the same way as reads and writes, so both services must supply them.
 */
using System.Collections.Generic;
using System.IO;
using Torrovio.Shared;
using Torrovio.Studio.Exports;

namespace Torrovio.Studio.Workspace {
	public class WorkspaceFileService : IWorkspaceFileService {

		/// <summary>
		/// Only the fallback file service is resolved eagerly; the project service stays null until
		/// Initialize.
		/// </summary>
		public WorkspaceFileService (IOriginalServiceProvider originalServiceProvider, IDIProvider diProvider) {

			mDIProvider = diProvider;
			mFileService = originalServiceProvider.GetInstance<IFileService>();
		}

		/// <summary>
		/// Repeated calls replace the project service with a fresh DI lookup; a null result sends
		/// all calls back to the fallback.
		/// </summary>
		public void Initialize () {
			
			mProjectFileService = mDIProvider.GetInstance<IProjectFileService>();
		}

		public bool CopyFile (string sourcePath, string destinationPath, bool overwriteDestination) {

			return GetService().CopyFile(sourcePath, destinationPath, overwriteDestination);
		}

		public bool CopyFile (string sourcePath, string destinationPath) {

			return GetService().CopyFile(sourcePath, destinationPath);
		}

		/// <summary>
		/// When the caller omits the flag, overwriteDestination defaults to true and is passed
		/// through as such.
		/// </summary>
		public bool CreateFile (string filePath, bool overwriteDestination = true) {

			return GetService().CreateFile(filePath, overwriteDestination);
		}

		public bool DeleteFile (string filePath) {

			return GetService().DeleteFile(filePath);
		}

		public bool DeleteFile (string filePath, bool recycle) {

			return GetService().DeleteFile(filePath, recycle);
		}

		public bool FileExists (string filePath) {

			return GetService().FileExists(filePath);
		}

		public bool MoveFile (string sourcePath, string destinationPath) {

			return GetService().MoveFile(sourcePath, destinationPath);
		}

		/// <summary>
		/// Unlike the two-argument overload, this one passes an explicit overwrite flag and returns
		/// the chosen service's message through the out parameter.
		/// </summary>
		public bool MoveFile (string sourcePath, string destinationPath, bool overwriteDestination, out string message) {

			return GetService().MoveFile(sourcePath, destinationPath, overwriteDestination, out message);
		}

		/// <summary>
		/// The params array is handed over as-is, so an empty call passes a zero-length array
		/// rather than null.
		/// </summary>
		public string CombinePaths (params string[] paths) {

			return GetService().CombinePaths(paths);
		}

		public string GetDirectoryName (string path) {

			return GetService().GetDirectoryName(path);
		}

		public string GetFileExtension (string path) {

			return GetService().GetFileExtension(path);
		}

		public string GetFileName (string filePath) {

			return GetService().GetFileName(filePath);
		}

		public string GetFileNameWithoutExtension (string filePath) {

			return GetService().GetFileNameWithoutExtension(filePath);
		}

		public string GetFullPath (string path) {

			return GetService().GetFullPath(path);
		}

		public string ReadAllText (string filePath) {

			return GetService().ReadAllText(filePath);
		}

		public IEnumerable<string> ReadLines (string filePath) {

			return GetService().ReadLines(filePath);
		}

		public void WriteAllText (string filePath, string content) {

			GetService().WriteAllText(filePath, content);
		}

		public byte[] ReadAllBytes(string filePath) {

			return GetService().ReadAllBytes(filePath);
		}

		public void WriteAllBytes(string filePath, byte[] content) {

			GetService().WriteAllBytes(filePath, content);
		}

		public string[] FindInFiles (string directoryPath, string containsText, bool ignoreCase,
			SearchOption searchType) {

			return GetService().FindInFiles(directoryPath, containsText, ignoreCase, searchType);
		}

		/// <summary>
		/// This overload passes the file wildcards as a params array; the shorter overload passes
		/// none.
		/// </summary>
		public string[] FindInFiles (string directoryPath, string containsText, bool ignoreCase,
			SearchOption searchType, params string[] fileWildcards) {

			return GetService().FindInFiles(directoryPath, containsText, ignoreCase, searchType, fileWildcards);
		}

		public bool IsFileReadOnly (string filePath) {

			return GetService().IsFileReadOnly(filePath);
		}

		public void MakeWritable (string filePath) {
			GetService().MakeWritable(filePath);
		}

		public char[] GetInvalidPathChars()
		{
			return GetService().GetInvalidPathChars();
		}

		public char[] GetInvalidFileNameChars()
		{
			return GetService().GetInvalidFileNameChars();
		}

		/// <summary>
		/// The choice is made on every call: with mProjectFileService null, mFileService is used;
		/// once Initialize sets it, the project service is returned as an IFileService.
		/// </summary>
		private IFileService GetService () {

			return mProjectFileService ?? mFileService;
		}

		private readonly IDIProvider mDIProvider;
		private readonly IFileService mFileService;
		/// <summary>
		/// Set only by Initialize; null until then.
		/// </summary>
		private IProjectFileService mProjectFileService;
	}
}
