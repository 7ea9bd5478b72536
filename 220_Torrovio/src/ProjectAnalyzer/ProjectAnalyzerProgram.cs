/*
 * Command-line entry point: it parses options, builds the DI container, runs one analysis and
 * turns the outcome into the process exit code. Main keeps a product assembly resolver alive
 * around Start, and NoInlining keeps Start a separate method, so the JIT loads the types Start
 * uses only once it is called inside that scope. Kept violations map to 0 for none, 1 for
 * information, 2 for warning and 3 for error. Failures use -1 to -3, 4 and 5.
 */
using CommandLine;
using Torrovio.ProjectAnalyzer.Models;
using Torrovio.ProjectAnalyzer.Services;
using Torrovio.Shared.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Torrovio.ProjectAnalyzer
{
	[ExcludeFromCodeCoverage]
	public class ProjectAnalyzerProgram
	{
		private const string SHELL_ASSEMBLY = "Torrovio.Product";

		private const int UNEXPECTED_ERROR_EXIT_CODE = -1;
		private const int INVALID_COMMAND_LINE_ARGS_EXIT_CODE = -2;
		private const int TIMEOUT_EXIT_CODE = -3;
		private const int NO_VIOLATION_EXIT_CODE = 0;
		private const int INFO_VIOLATION_EXIT_CODE = 1;
		private const int WARNING_VIOLATION_EXIT_CODE = 2;
		private const int ERROR_VIOLATION_EXIT_CODE = 3;
		private const int FILE_NOT_FOUND_EXIT_CODE = 4;
		private const int PROJECT_ERROR_EXIT_CODE = 5;

		[System.STAThread]
		public static void Main(string[] args)
		{
			using(new Torrovio.Updater.TypeManagement.ProductAssemblyResolver("Runtime3", new string[] { "NativeFoundation" }))
			{
				Start(args);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void Start(string[] args)
		{
			try
			{
				// Help text passes through LocalTextWriter, which strips the --version line, and
				// AutoVersion is off so that option is not handled.
				Parser parser = new Parser(settings =>
				{
					settings.HelpWriter = new LocalTextWriter();
					settings.CaseSensitive = false;
					settings.AutoVersion = false;
				});

				ProjectAnalyzerOptions options = null;
				// Any parse failure, a help request included, reaches LogErrors, which exits the
				// process, so options is non-null after this statement.
				parser
					.ParseArguments<ProjectAnalyzerOptions>(args)
					.WithParsed(o => options = o)
					.WithNotParsed(LogErrors);

				// Startup services get the parsed options first. Required services then load from
				// the shell assembly and finish by switching the file-system wrappers to their
				// project services.
				DIContainer containerManager = new DIContainer();
				ProjectAnalyzerRegistrationService registrationHandler = new ProjectAnalyzerRegistrationService(containerManager);
				registrationHandler.RegisterStartupServices(args, options);
				registrationHandler.RegisterRequiredServices(Assembly.Load(SHELL_ASSEMBLY));
				registrationHandler.CreateMonitorServices();
				registrationHandler.RegisterUI();

				// Info logging is on only with an output file, so without one the console carries
				// just the JSON report and any errors.
				bool showInfo = !string.IsNullOrWhiteSpace(options.OutputFile);

				IProjectAnalyzerLogger logger = containerManager.GetInstance<IProjectAnalyzerLogger>();
				logger.IsInfoEnabled = showInfo;

				// ErrorOnly sets both ignore flags. A missing timeout becomes -1, which WaitOne
				// treats as an unlimited wait.
				IProjectAnalyzerService projectAnalyzerService = containerManager.GetInstance<IProjectAnalyzerService>();

				/* Analyze the project */
				if(!projectAnalyzerService.AnalyzeProject(options.ProjectFile, options.UseDefault, (options.IgnoreInfo || options.ErrorOnly), (options.IgnoreWarning || options.ErrorOnly), options.TimeoutMs.GetValueOrDefault(-1), out ProjectAnalyzerReport report, out bool fileNotFound, out bool openFailed, out bool timedOut))
				{
					// The flags are checked in this order and the first one set decides the exit
					// code; with none set the failure maps to -1.
					if(fileNotFound)
					{
						Environment.Exit(FILE_NOT_FOUND_EXIT_CODE);
					}
					if(openFailed)
					{
						Environment.Exit(PROJECT_ERROR_EXIT_CODE);
					}
					if(timedOut)
					{
						Environment.Exit(TIMEOUT_EXIT_CODE);
					}

					Environment.Exit(UNEXPECTED_ERROR_EXIT_CODE);
				}

				// With no kept violations the process exits with 0, without printing or saving any
				// report.
				if(report.Violations.Count == 0)
				{
					Environment.Exit(NO_VIOLATION_EXIT_CODE);
				}

				/* Report violations and save the report if --output-file is used */
				IProjectAnalyzerReporter resultReporter = containerManager.GetInstance<IProjectAnalyzerReporter>();
				resultReporter.ReportResults(report, options.OutputFile);

				/* Exit with the appropriate exit code depending on the highest severity found */
				if(report.ErrorCount > 0)
				{
					// Errors are never filtered out, so any error outranks warnings and
					// information.
					Environment.Exit(ERROR_VIOLATION_EXIT_CODE);
				}
				else if(report.WarningCount > 0)
				{
					Environment.Exit(WARNING_VIOLATION_EXIT_CODE);
				}
				else
				{
					// Violations exist, but none was counted as an error or a warning.
					Environment.Exit(INFO_VIOLATION_EXIT_CODE);
				}
			}
			catch(Exception ex)
			{
				// Any exception, from registration, resolution or the analysis call, is traced and
				// mapped to -1.
				Trace.TraceError("Unexpected error encountered.");
				Trace.TraceError(ex.ToString());
				Environment.Exit(UNEXPECTED_ERROR_EXIT_CODE);
			}
		}

		/// <summary>
		/// Forwards help text to the console, but first cuts from the CRLF before the first "
		/// --version " through the CRLF after it, both breaks included. Example: "a\r\n  --version
		/// x\r\nb" becomes "ab". If either CRLF is missing, the text is written unchanged.
		/// </summary>
		private class LocalTextWriter : TextWriter
		{
			public override System.Text.Encoding Encoding => Console.Out.Encoding;

			public override void Write(string value)
			{
				var idx = value.IndexOf(" --version ");
				if(idx >= 0)
				{
					// need to remove from previous new line:
					var previousIdx = value.LastIndexOf("\r\n", idx);
					if(previousIdx >= 0)
					{
						var end = value.IndexOf("\r\n", idx);
						if(end >= 0)
						{
							value = value.Substring(0, previousIdx) + value.Substring(end + 2);
						}
					}
				}
				Console.Out.Write(value);
			}
		}

		/// <summary>
		/// The errors are not inspected. Every parse failure exits with -2.
		/// </summary>
		private static void LogErrors(IEnumerable<CommandLine.Error> errors)
		{
			errors.ToList().ForEach(error => { });
			Environment.Exit(INVALID_COMMAND_LINE_ARGS_EXIT_CODE);
		}
	}
}
