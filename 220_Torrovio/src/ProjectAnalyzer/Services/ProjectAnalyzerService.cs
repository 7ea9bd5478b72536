/*
 * Runs one analysis of a project file and turns its result into a report. AnalyzeProject checks
 * that the file exists, opens the project and starts the analysis manager. It then blocks on an
 * event until the AnalysisCompleted handler stores the result and signals, or until the timeout
 * passes. The stored result is filtered by severity into counts and violation entries, then
 * cleared. The handler is subscribed in the constructor and unsubscribed in Dispose.
 */
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.ProjectAnalyzer.Models;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Torrovio.ProjectAnalyzer.Services
{
	public class ProjectAnalyzerService : IProjectAnalyzerService, IDisposable
	{
		private readonly IProjectService mProjectService;
		private readonly IFileService mFileService;
		private readonly IProjectAnalyzerLogger mLogger;
		private readonly IProjectAnalysisManager mProjectAnalysisManager;
		private readonly IProjectInformationService mProjectInformationService;
		private readonly IViolationTypeLoaderService mViolationTypeLoaderService;
		/// <summary>
		/// Auto-reset and created unsignalled, so each wait blocks until a completion signals, and
		/// each signal releases one wait.
		/// </summary>
		private readonly AutoResetEvent mWaitForAnalysis;
		/// <summary>
		/// Set by the completion handler and read only after the wait succeeds. It is cleared at
		/// the end of a successful call.
		/// </summary>
		private AnalysisResult mAnalysisResult;

		public ProjectAnalyzerService(
			IProjectService projectService,
			IFileService fileService,
			IProjectAnalyzerLogger logger,
			IProjectAnalysisManager projectAnalysisManager,
			IProjectInformationService projectInformationService,
			IViolationTypeLoaderService violationTypeLoaderService)
		{
			mProjectService = projectService;
			mFileService = fileService;
			mLogger = logger;
			mProjectAnalysisManager = projectAnalysisManager;
			mProjectInformationService = projectInformationService;
			mViolationTypeLoaderService = violationTypeLoaderService;

			mProjectAnalysisManager.AnalysisCompleted += ProjectAnalysisManager_AnalysisCompleted;

			mWaitForAnalysis = new AutoResetEvent(false);
		}

		public void Dispose()
		{
			mProjectAnalysisManager.AnalysisCompleted -= ProjectAnalysisManager_AnalysisCompleted;
		}

		public bool AnalyzeProject(
			string projectFile,
			bool useDefault,
			bool ignoreInfo,
			bool ignoreWarning,
			int timeoutMs,
			out ProjectAnalyzerReport report,
			out bool fileNotFound,
			out bool openFailed,
			out bool timedOut)
		{
			// Null, empty or whitespace paths throw rather than returning false with a flag.
			if(string.IsNullOrWhiteSpace(projectFile))
			{
				throw new ArgumentNullException(nameof(projectFile));
			}

			// All outs are assigned before any early return, and report stays null on every false
			// result.
			report = null;
			fileNotFound = false;
			openFailed = false;
			timedOut = false;

			mLogger.LogInformation("TORROVIO Project Analyzer");

			/* Project must exist */
			if(!mFileService.FileExists(projectFile))
			{
				fileNotFound = true;
				mLogger.LogError($"File does not exist - '{projectFile}'");
				return false;
			}

			mLogger.LogInformation($"Use default violation values: '{useDefault}'");
			mViolationTypeLoaderService.UseDefaultViolationTypes = useDefault;

			mLogger.LogInformation($"Opening project '{projectFile}'...");
			try
			{
				// A false return and an exception both count as an open failure. For an exception,
				// its message is added to the log.
				if(!mProjectService.Open(projectFile, false))
				{
					openFailed = true;
					mLogger.LogError($"Error opening project: '{projectFile}'");
					return false;
				}
			}
			catch(Exception ex)
			{
				openFailed = true;
				mLogger.LogError($"Error opening project: '{projectFile}'. {ex.Message}");
				return false;
			}

			mLogger.LogInformation("Project opened");
			mLogger.LogInformation("Running project analysis...");

			/* Run analysis */
			mProjectAnalysisManager.Analyze();

			// A negative timeout, -1 from the program when none is given, waits without limit.
			// After a timeout the stored result is not read.
			if(!mWaitForAnalysis.WaitOne(timeoutMs))
			{
				mLogger.LogError("Project analysis timed out.");
				timedOut = true;
				return false;
			}

			mLogger.LogInformation("Project analysis finished");

			/* Process analysis result */
			mLogger.LogInformation("Processing project analysis result...");

			// Local time formatted with the invariant culture: month/day/year followed by 24-hour
			// time.
			report = new ProjectAnalyzerReport()
			{
				Timestamp = DateTime.Now.ToString(CultureInfo.InvariantCulture),
				ProjectId = mProjectInformationService.ProjectId,
				ProjectPath = projectFile
			};

			// With no violations every count stays 0, and TotalCount is not assigned, so it is 0
			// too.
			if(mAnalysisResult.Violations.Any())
			{
				foreach(var violation in mAnalysisResult.Violations)
				{
					// Errors are always kept. Filtered warnings or information and every Ignore
					// hit continue, which moves to the next violation and skips the Add below.
					// Example: 2 errors, 3 warnings and 1 information item with ignoreWarning set
					// give counts of 2, 0 and 1, with TotalCount 3.
					switch(violation.Severity)
					{
						case ViolationSeverity.Error:
							report.ErrorCount++;
							break;
						case ViolationSeverity.Warning:
							if(ignoreWarning) continue;
							report.WarningCount++;
							break;
						case ViolationSeverity.Information:
							if(ignoreInfo) continue;
							report.InformationCount++;
							break;
						case ViolationSeverity.Ignore:
							continue;
					}

					report.Violations.Add(new ProjectAnalyzerViolation
					{
						Name = violation.Name,
						Description = violation.Description,
						FileName = violation.File,
						Location = violation.LocationText,
						Severity = violation.Severity.ToString()
					});
				}

				// Counts only kept entries, so the total can be below the raw number of
				// violations.
				report.TotalCount = report.Violations.Count;
			}

			mLogger.LogInformation("Finished processing project analysis result");

			// Cleared after use, so the next call reads the result of its own completion.
			mAnalysisResult = null;
			return true;
		}

		/// <summary>
		/// Stores the result before signalling, so the waiting call finds it once it wakes.
		/// </summary>
		private void ProjectAnalysisManager_AnalysisCompleted(object sender, ProjectAnalysisEventArgs e)
		{
			mAnalysisResult = e.AnalysisResult;
			mWaitForAnalysis.Set();
		}
	}
}
