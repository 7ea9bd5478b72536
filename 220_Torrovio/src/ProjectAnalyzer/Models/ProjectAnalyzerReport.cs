/*
 * Holds the result of one project analysis: identifying fields, per-severity counts and the kept
 * violations, which the analyzer fills and the reporter writes as JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Torrovio.ProjectAnalyzer.Models
{
	public class ProjectAnalyzerReport
	{
		public ProjectAnalyzerReport()
		{
		}

		public string Timestamp { get; set; }

		public string ProjectId { get; set; }

		public string ProjectPath { get; set; }

		/// <summary>
		/// Include keeps each count in the JSON even when it is zero, whatever default-value
		/// handling the serializer would otherwise use.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		public int InformationCount { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		public int WarningCount { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		public int ErrorCount { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		public int TotalCount { get; set; }

		/// <summary>
		/// Get-only and created with the object, so it is never null and callers add to it rather
		/// than replace it.
		/// </summary>
		public List<ProjectAnalyzerViolation> Violations { get; } = new List<ProjectAnalyzerViolation>();
	}
}
