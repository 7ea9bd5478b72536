/*
 * Directory file collector with an Initialize step that switches it to the project collector.
 */
using Torrovio.Core.Shared.Services;

namespace Torrovio.ProjectAnalyzer.Services
{
	public interface IProjectAnalyzerDirectoryFileCollector : IDirectoryFileCollector
	{
		void Initialize();
	}
}
