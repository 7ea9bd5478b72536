using System.Collections.Generic;
using System.Linq;
using Torrovio.Shared;

namespace Torrovio.Core.Shared.Services
{
	/// <summary>
	/// Collects the files in a directory and all its subdirectories that the exclude and include
	/// patterns let through (see <see cref="FileMatcher"/>).
	/// </summary>
	public class DirectoryFileCollector : IDirectoryFileCollector
	{
		private readonly IDirectoryService mDirectoryService;
		private readonly IFileMatcher mFileMatcher = new FileMatcher();

		public DirectoryFileCollector(IDirectoryService directoryService)
		{
			mDirectoryService = directoryService;
		}

		public IEnumerable<string> GetFiles(string path, IEnumerable<string> excludePatterns, IEnumerable<string> includePatterns)
		{
			if(!mDirectoryService.DirectoryExists(path))
			{
				return Enumerable.Empty<string>();
			}

			return mFileMatcher.GetMatchedFiles(path, mDirectoryService.GetFiles(path, "*", true), excludePatterns, includePatterns);
		}
	}
}
