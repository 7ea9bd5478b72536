/*
 * Wraps the console logger. Errors and console output always pass through, but informational
 * messages pass only while IsInfoEnabled is true.
 */
using Torrovio.Tools.Services;

namespace Torrovio.ProjectAnalyzer.Services
{
	public class ProjectAnalyzerLogger : IProjectAnalyzerLogger
	{
		private readonly IConsoleLogger mConsoleLogger;

		public ProjectAnalyzerLogger(IConsoleLogger consoleLogger)
		{
			mConsoleLogger = consoleLogger;
		}

		/// <summary>
		/// False by default. The program sets it to whether an output file was given.
		/// </summary>
		public bool IsInfoEnabled { get; set; }

		public void WriteConsoleOutput(string message)
		{
			mConsoleLogger.LogInformation(message);
		}

		public void LogInformation(string message)
		{
			if(IsInfoEnabled)
			{
				mConsoleLogger.LogInformation(message);
			}
		}

		public void LogError(string message)
		{
			mConsoleLogger.LogError(message);
		}
	}
}
