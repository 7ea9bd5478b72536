/*
 * Runs one project analysis. A false return is a failure, and the out flags tell a missing file, a
 * failed open or a timeout apart.
 */
using Torrovio.ProjectAnalyzer.Models;

namespace Torrovio.ProjectAnalyzer.Services
{
	public interface IProjectAnalyzerService
	{
		bool AnalyzeProject(string projectFile, bool useDefault, bool ignoreInfo, bool ignoreWarning, int timeoutMs, out ProjectAnalyzerReport report, out bool fileNotFound, out bool openFailed, out bool timedOut);
	}
}
