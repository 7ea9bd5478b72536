/*
 * Defines the contract for checks that run over one automation model and return any rule
 * violations they find.
 */
using System.Collections.Generic;
using RaltaRix.Design;
using Torrovio.Design.Models;
using Torrovio.ProjectAnalysis.Models;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface IAutomationAnalyzer
    {
        IEnumerable<Violation> Analyze(AutomationModel automationModel, 
            IEnumerable<ComponentIdentity> externalComponentIds);
    }
}
