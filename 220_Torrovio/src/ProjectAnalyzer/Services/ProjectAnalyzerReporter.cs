/*
 * Outputs a report either as indented JSON on the console or through the persistence service to a
 * file. Progress messages go through the info log, which the program enables only when a file is
 * given.
 */
using Newtonsoft.Json;
using Torrovio.ProjectAnalyzer.Models;
using Torrovio.Shared;
using System;

namespace Torrovio.ProjectAnalyzer.Services
{
	public class ProjectAnalyzerReporter : IProjectAnalyzerReporter
	{
		private readonly IPersistenceService mPersistenceService;
		private readonly IProjectAnalyzerLogger mLogger;

		public ProjectAnalyzerReporter(
			IPersistenceService persistenceService,
			IProjectAnalyzerLogger logger)
		{
			mPersistenceService = persistenceService;
			mLogger = logger;
		}

		public void ReportResults(ProjectAnalyzerReport report, string outputFile)
		{
			// A null report throws before anything is logged or written.
			if(report == null)
			{
				throw new ArgumentNullException(nameof(report));
			}

			mLogger.LogInformation("Saving project analysis result...");

			/* If no output-file, print output to the console. */
			if(string.IsNullOrWhiteSpace(outputFile))
			{
				// Console output ignores IsInfoEnabled, so the JSON is always printed when there
				// is no output file.
				string resultJson = JsonConvert.SerializeObject(report, Formatting.Indented);
				mLogger.WriteConsoleOutput(resultJson);
				return;
			}

			/* If output-file, save as json file */
			mPersistenceService.Save(outputFile, report);
			mLogger.LogInformation($"Saved project analysis result to file '{outputFile}'");
		}
	}
}
