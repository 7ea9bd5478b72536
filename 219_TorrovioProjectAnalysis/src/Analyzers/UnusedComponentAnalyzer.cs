/*
 * Reports components that are declared but never hosted, as violation 051, at two levels. Per
 * automation, it compares the automation's ComponentIds against its HostedComponentIds. Per
 * project, it compares GlobalContainerCompIds against HostedIds. It works on the whole
 * ProjectAnalysisInfo rather than on one automation, which is why it derives from
 * BaseProjectAnalyzer and takes no analysis helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    [Service(typeof(IUnusedComponentAnalyzer), ServiceType.Singleton, SupportedContainers.Studio)]
    [ViolationAttribute("051", Torrovio.Design.Models.ViolationSeverity.Warning, "Unused component", ViolationDescriptions.UNUSED_COMPONENT, ViolationGroups.BEST_PRACTICES, false)]
    public class UnusedComponentAnalyzer : BaseProjectAnalyzer, IUnusedComponentAnalyzer
    {
        private readonly IViolationTypeLoaderService mViolationTypeLoaderService;

        public UnusedComponentAnalyzer(IAnalyzerManager analyzerManager, IViolationFactory violationFactory, IViolationTypeLoaderService violationTypeLoaderService)
            : base(analyzerManager, violationFactory)
        {
            mViolationTypeLoaderService = violationTypeLoaderService;
        }

        public override IEnumerable<Violation> Analyze(ProjectAnalysisInfo projectAnalysisInfo)
        {
            if (projectAnalysisInfo == null)
            {
                throw new ArgumentNullException(nameof(projectAnalysisInfo));
            }

            var violations = new List<Violation>();

            // Analyze each automation model's component IDs
            if (mViolationTypeLoaderService.GetSeverity("051") != Torrovio.Design.Models.ViolationSeverity.Ignore)
            {
                foreach (var automation in projectAnalysisInfo.AutomationModels)
                {
                    // Except returns the distinct elements of the first sequence that are missing
                    // from the second. An ID listed twice in ComponentIds but never hosted yields
                    // one violation for that automation, while the same ID unused in two
                    // automations yields two.
                    foreach (var compId in automation.ComponentIds.Except(automation.HostedComponentIds))
                    {
                        var violation = ViolationFactory.CreateViolation("051", compId);
                        violations.Add(violation);
                    }
                }
            }

            // Analyze project-level component IDs
            if (mViolationTypeLoaderService.GetSeverity("051") != Torrovio.Design.Models.ViolationSeverity.Ignore)
            {
                var componentsToAnalyze = projectAnalysisInfo.GlobalContainerCompIds.Except(projectAnalysisInfo.HostedIds);

                foreach (var compId in componentsToAnalyze)
                {
                    var violation = ViolationFactory.CreateViolation("051", compId);
                    violations.Add(violation);
                }
            }

            return violations;
        }
    }
}
