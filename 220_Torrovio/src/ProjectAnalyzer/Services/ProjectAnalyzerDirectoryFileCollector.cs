/*
 * Collects directory files through whichever of two collectors is current. Until Initialize runs
 * it uses the collector from the original service provider. After that it uses the project
 * collector resolved from the main container.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using System.Collections.Generic;

namespace Torrovio.ProjectAnalyzer.Services
{
	public class ProjectAnalyzerDirectoryFileCollector : IProjectAnalyzerDirectoryFileCollector
	{
		private readonly IDIProvider mDiProvider;
		private readonly IDirectoryFileCollector mDirectoryFileCollector;
		/// <summary>
		/// Null until Initialize, and while it is null GetService uses the fallback collector.
		/// </summary>
		private IProjectDirectoryFileCollector mProjectDirectoryFileCollector;

		public ProjectAnalyzerDirectoryFileCollector(IDIProvider diProvider, IOriginalServiceProvider originalServiceProvider)
		{
			mDiProvider = diProvider;
			mDirectoryFileCollector = originalServiceProvider.GetInstance<IDirectoryFileCollector>();
		}

		public void Initialize()
		{
			mProjectDirectoryFileCollector = mDiProvider.GetInstance<IProjectDirectoryFileCollector>();
		}

		public IEnumerable<string> GetFiles(string path, IEnumerable<string> excludePatterns, IEnumerable<string> includePatterns)
		{
			return GetService().GetFiles(path, excludePatterns, includePatterns);
		}

		private IDirectoryFileCollector GetService()
		{
			// The cast gives ?? one operand type. The project collector is used once Initialize
			// has set it to a non-null value.
			return (IDirectoryFileCollector)mProjectDirectoryFileCollector ?? mDirectoryFileCollector;
		}
	}
}
