/*
 * Forwards every file operation unchanged to whichever file service is current. Before Initialize
 * that is the IFileService from the original service provider's separate container. After
 * Initialize it is the project file service from the main container. The registration service
 * switches it only after the containers are loaded, so file access during setup uses the fallback.
 */
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using System.Collections.Generic;
using System.IO;

namespace Torrovio.ProjectAnalyzer.Services
{
	public class ProjectAnalyzerFileService : IProjectAnalyzerFileService
	{
		/// <summary>
		/// The main container is kept so that Initialize can resolve the project file service after
		/// all registrations exist.
		/// </summary>
		private readonly IDIProvider mDiProvider;
		/// <summary>
		/// Fallback resolved in the constructor from the separate container. It is used whenever
		/// the project service is null.
		/// </summary>
		private readonly IFileService mFileService;
		/// <summary>
		/// Not readonly because Initialize assigns it after construction. It stays null until then.
		/// </summary>
		private IProjectFileService mProjectFileService;

		public ProjectAnalyzerFileService(IDIProvider diProvider, IOriginalServiceProvider originalServiceProvider)
		{
			mDiProvider = diProvider;
			mFileService = originalServiceProvider.GetInstance<IFileService>();
		}

		/// <summary>
		/// Repeated calls re-resolve and replace the project service. A null result leaves calls on
		/// the fallback.
		/// </summary>
		public void Initialize()
		{
			mProjectFileService = mDiProvider.GetInstance<IProjectFileService>();
		}

		/// <summary>
		/// This and every public member below forward their arguments and return values as they
		/// are, adding no checks or error handling.
		/// </summary>
		public bool CopyFile(string sourcePath, string destinationPath, bool overwriteDestination)
		{
			return GetService().CopyFile(sourcePath, destinationPath, overwriteDestination);
		}

		public bool CopyFile(string sourcePath, string destinationPath)
		{
			return GetService().CopyFile(sourcePath, destinationPath);
		}

		/// <summary>
		/// The default of true applies only to calls made through this class type. Calls through an
		/// interface use that interface's default.
		/// </summary>
		public bool CreateFile(string filePath, bool overwriteDestination = true)
		{
			return GetService().CreateFile(filePath, overwriteDestination);
		}

		public bool DeleteFile(string filePath)
		{
			return GetService().DeleteFile(filePath);
		}

		public bool DeleteFile(string filePath, bool recycle)
		{
			return GetService().DeleteFile(filePath, recycle);
		}

		public bool FileExists(string filePath)
		{
			return GetService().FileExists(filePath);
		}

		public bool MoveFile(string sourcePath, string destinationPath)
		{
			return GetService().MoveFile(sourcePath, destinationPath);
		}

		public bool MoveFile(string sourcePath, string destinationPath, bool overwriteDestination, out string message)
		{
			return GetService().MoveFile(sourcePath, destinationPath, overwriteDestination, out message);
		}

		/// <summary>
		/// The params array is handed on as one array, so callers' paths reach the current service
		/// in the same order.
		/// </summary>
		public string CombinePaths(params string[] paths)
		{
			return GetService().CombinePaths(paths);
		}

		public string GetDirectoryName(string path)
		{
			return GetService().GetDirectoryName(path);
		}

		public string GetFileExtension(string path)
		{
			return GetService().GetFileExtension(path);
		}

		public string GetFileName(string filePath)
		{
			return GetService().GetFileName(filePath);
		}

		public string GetFileNameWithoutExtension(string filePath)
		{
			return GetService().GetFileNameWithoutExtension(filePath);
		}

		public string GetFullPath(string path)
		{
			return GetService().GetFullPath(path);
		}

		public string ReadAllText(string filePath)
		{
			return GetService().ReadAllText(filePath);
		}

		public IEnumerable<string> ReadLines(string filePath)
		{
			return GetService().ReadLines(filePath);
		}

		public void WriteAllText(string filePath, string content)
		{
			GetService().WriteAllText(filePath, content);
		}

		public byte[] ReadAllBytes(string filePath)
		{
			return GetService().ReadAllBytes(filePath);
		}

		public void WriteAllBytes(string filePath, byte[] content)
		{
			GetService().WriteAllBytes(filePath, content);
		}

		public string[] FindInFiles(string directoryPath, string containsText, bool ignoreCase, SearchOption searchType)
		{
			return GetService().FindInFiles(directoryPath, containsText, ignoreCase, searchType);
		}

		public string[] FindInFiles(string directoryPath, string containsText, bool ignoreCase, SearchOption searchType, params string[] fileWildcards)
		{
			return GetService().FindInFiles(directoryPath, containsText, ignoreCase, searchType, fileWildcards);
		}

		public bool IsFileReadOnly(string filePath)
		{
			return GetService().IsFileReadOnly(filePath);
		}

		public void MakeWritable(string filePath)
		{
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
		/// Chosen on each call, so one caller can see both services if Initialize runs between its
		/// calls.
		/// </summary>
		private IFileService GetService()
		{
			return (IFileService)mProjectFileService ?? mFileService;
		}
	}
}
