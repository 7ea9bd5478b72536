/*
 * Plain result holder with a run flag, the ids chosen for analysis, and a cancel flag.
 */
using System.Collections.Generic;

namespace Torrovio.ProjectAnalysis.Models
{
    public class AnalysisSelectorResult
    {
        public bool RunProjectAnalysis { get; set; }
        public IEnumerable<string> IdsToAnalyze { get; set; }
        public bool Canceled { get; set; }
    }
}
