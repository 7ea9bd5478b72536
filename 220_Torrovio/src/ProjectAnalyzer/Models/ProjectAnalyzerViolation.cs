/*
 * One reported violation as plain strings; Severity holds the enum name text.
 */
namespace Torrovio.ProjectAnalyzer.Models
{
	public class ProjectAnalyzerViolation
	{
		public ProjectAnalyzerViolation()
		{
		}

		public string Name { get; set; }

		public string Description { get; set; }

		public string Severity { get; set; }

		public string Location { get; set; }

		public string FileName { get; set; }
	}
}
