using System.Diagnostics.CodeAnalysis;
using CommandLine;

namespace Torrovio.ProjectAnalyzer
{
	/// <summary>
	/// Options used with the project analyzer command.
	/// </summary>

	[ExcludeFromCodeCoverage]
	public class ProjectAnalyzerOptions
	{
		/// <summary>
		/// A missing file gives exit code 4.
		/// </summary>
		[Option('p', "project", Required = true, HelpText = "Full path to project file.")]
		public string ProjectFile { get; set; }

		/// <summary>
		/// When empty, the report is written to the console as JSON.
		/// </summary>
		[Option('o', "output-file", Required = false, HelpText = "File to save the analysis report to.")]
		public string OutputFile { get; set; }

		[Option("use-default", Required = false, HelpText = "Use the default violation severities instead of the project's.")]
		public bool UseDefault { get; set; }

		[Option("ignore-info", Required = false, HelpText = "Leave info violations out of the report.")]
		public bool IgnoreInfo { get; set; }

		[Option("ignore-warning", Required = false, HelpText = "Leave warning violations out of the report.")]
		public bool IgnoreWarning { get; set; }

		[Option("error-only", Required = false, HelpText = "Report error violations only.")]
		public bool ErrorOnly { get; set; }

		/// <summary>
		/// When not set, the analysis is awaited without limit.
		/// </summary>
		[Option('t', "timeout", Required = false, HelpText = "Time in milliseconds to wait for the analysis.")]
		public int? TimeoutMs { get; set; }
	}
}
