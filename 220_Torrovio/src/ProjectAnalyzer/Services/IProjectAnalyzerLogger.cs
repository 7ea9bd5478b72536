/*
 * Logger contract. In ProjectAnalyzerLogger, IsInfoEnabled gates only LogInformation.
 */
namespace Torrovio.ProjectAnalyzer.Services
{
	public interface IProjectAnalyzerLogger
	{
		bool IsInfoEnabled { get; set; }
		void WriteConsoleOutput(string message);
		void LogInformation(string message);
		void LogError(string message);
	}
}
