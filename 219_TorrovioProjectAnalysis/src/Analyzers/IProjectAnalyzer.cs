/*
 * Defines the contract for checks that run over a whole project and return violations.
 */
using System.Collections.Generic;
using Torrovio.Design.Models;
using Torrovio.ProjectAnalysis.Models;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface IProjectAnalyzer
    {
        IEnumerable<Violation> Analyze(ProjectAnalysisInfo projectAnalysisInfo);
    }
}
