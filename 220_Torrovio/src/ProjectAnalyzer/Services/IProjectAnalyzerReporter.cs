/*
 * Sends a finished report to the console or to the named output file.
 */
using Torrovio.ProjectAnalyzer.Models;

namespace Torrovio.ProjectAnalyzer.Services
{
	public interface IProjectAnalyzerReporter
	{
		void ReportResults(ProjectAnalyzerReport report, string outputFile);
	}
}
