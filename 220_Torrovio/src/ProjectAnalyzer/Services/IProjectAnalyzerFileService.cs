/*
 * File service with an Initialize step that switches it to the project service.
 */
using Torrovio.Shared;

namespace Torrovio.ProjectAnalyzer.Services
{
	public interface IProjectAnalyzerFileService : IFileService
	{
		void Initialize();
	}
}
