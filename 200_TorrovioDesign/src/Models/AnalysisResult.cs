/*
 * Result of one analysis run: the violations found, when the run started and how long it took.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Design.Models
{
	public class AnalysisResult
	{
		public IEnumerable<Violation> Violations { get; set; }

		public DateTime StartTime { get; set; }

		public TimeSpan RunDuration { get; set; }
	}
}
