/*
 * Checks every block in an automation for missing links and chooses one violation code by block
 * type. Entry points, events and labels need an outgoing link; exit points and jumps need an
 * incoming one; every other block goes through the default rules. Only execution and decision
 * links count as connections, except for violation 041, which looks at links of any kind. A code's
 * severity is looked up only when a block fails that code's link test, and a code set to Ignore is
 * skipped without affecting the other codes. A block yields at most one violation.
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
using RaltaRixComponentIdentity = global::RaltaRix.Design.ComponentIdentity;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    [Service(typeof(IUnconnectedBlockAnalyzer), ServiceType.Singleton, SupportedContainers.Studio)]
    [ViolationAttribute("041", Torrovio.Design.Models.ViolationSeverity.Warning, "Unconnected block", ViolationDescriptions.UNCONNECTED_BLOCK, ViolationGroups.BEST_PRACTICES, false)]
    [ViolationAttribute("042", Torrovio.Design.Models.ViolationSeverity.Warning, "Abnormal execution end", ViolationDescriptions.NO_EXECUTION_BLOCK, ViolationGroups.AUTOMATION_CONTENT, false)]
    [ViolationAttribute("043", Torrovio.Design.Models.ViolationSeverity.Warning, "Orphaned entry point", ViolationDescriptions.NO_EXECUTION_ENTRY_POINT, ViolationGroups.AUTOMATION_CONTENT, false)]
    [ViolationAttribute("044", Torrovio.Design.Models.ViolationSeverity.Warning, "Orphaned exit point ", ViolationDescriptions.NO_EXECUTION_EXIT_POINT, ViolationGroups.AUTOMATION_CONTENT, false)]
    [ViolationAttribute("045", Torrovio.Design.Models.ViolationSeverity.Warning, "Orphaned event", ViolationDescriptions.NO_EXECUTION_EVENT, ViolationGroups.AUTOMATION_CONTENT, false)]
    [ViolationAttribute("046", Torrovio.Design.Models.ViolationSeverity.Warning, "Orphaned jump", ViolationDescriptions.NO_EXECUTION_JUMP, ViolationGroups.AUTOMATION_CONTENT, false)]
    [ViolationAttribute("047", Torrovio.Design.Models.ViolationSeverity.Warning, "Orphaned label", ViolationDescriptions.NO_EXECUTION_LABEL, ViolationGroups.AUTOMATION_CONTENT, false)]
    public class UnconnectedBlockAnalyzer : BaseAutomationAnalyzer, IUnconnectedBlockAnalyzer
    {
        private readonly IViolationTypeLoaderService mViolationTypeLoaderService;

        public UnconnectedBlockAnalyzer(
            IAnalyzerManager analyzerManager,
            IViolationFactory violationFactory,
            IAnalysisHelper analysisHelper,
            IViolationTypeLoaderService violationTypeLoaderService)
            : base(analyzerManager, violationFactory, analysisHelper)
        {
            mViolationTypeLoaderService = violationTypeLoaderService;
        }

        public override IEnumerable<Violation> Analyze(AutomationModel automationModel, IEnumerable<RaltaRixComponentIdentity> externalComponentIds)
        {
            if (automationModel == null)
            {
                throw new ArgumentNullException(nameof(automationModel));
            }

            if (externalComponentIds == null)
            {
                throw new ArgumentNullException(nameof(externalComponentIds));
            }

            var violations = new List<Violation>();
            Violation violation;

            // Blocks are visited in model order, and violations are appended in that same order.
            foreach (var item in automationModel.Blocks)
            {
                // Both flags ignore any link that is neither an execution nor a decision link, so
                // a block wired only by data links has neither flag set.
                var hasInputLink = item.InputLinks.Any(link => link.IsExecutionLink || link.IsDecisionLink);
                var hasOutputLink = item.OutputLinks.Any(link => link.IsExecutionLink || link.IsDecisionLink);
                // Each case matches by exact type equality on ConnectableType. A null type fails
                // every not-null pattern and falls through to the default rules.
                switch (item.ConnectableType)
                {
                    case not null when item.ConnectableType == typeof(global::RaltaRix.Automation.EntryPoint):
                        // Because && short-circuits, the severity is looked up only when the link
                        // test has already failed. An entry point with any outgoing execution or
                        // decision link gets no violation.
                        if (!hasOutputLink && mViolationTypeLoaderService.GetSeverity("043") != Torrovio.Design.Models.ViolationSeverity.Ignore)
                        {
                            violation = ViolationFactory.CreateViolation("043", item.ConnectableId, item.PartId);
                            violations.Add(violation);
                        }
                        break;

                    case not null when item.ConnectableType == typeof(global::RaltaRix.Automation.ExitPoint):
                        // An exit point counts as connected even when its only inbound link is a
                        // decision link.
                        if (!hasInputLink && mViolationTypeLoaderService.GetSeverity("044") != Torrovio.Design.Models.ViolationSeverity.Ignore)
                        {
                            violation = ViolationFactory.CreateViolation("044", item.ConnectableId, item.PartId);
                            violations.Add(violation);
                        }
                        break;

                    case not null when item.ConnectableType == typeof(global::RaltaRix.Automation.ConnectableEvent):
                        if (!hasOutputLink && mViolationTypeLoaderService.GetSeverity("045") != Torrovio.Design.Models.ViolationSeverity.Ignore)
                        {
                            violation = ViolationFactory.CreateViolation("045", item.ConnectableId, item.PartId);
                            violations.Add(violation);
                        }
                        break;

                    // Labels are checked for outgoing links and jumps for incoming ones, in the
                    // same pattern as entry and exit points.
                    case not null when item.ConnectableType == typeof(global::RaltaRix.Automation.LabelHost):
                        if (!hasOutputLink && mViolationTypeLoaderService.GetSeverity("047") != Torrovio.Design.Models.ViolationSeverity.Ignore)
                        {
                            violation = ViolationFactory.CreateViolation("047", item.ConnectableId, item.PartId);
                            violations.Add(violation);
                        }
                        break;

                    case not null when item.ConnectableType == typeof(global::RaltaRix.Automation.JumpHost):
                        if (!hasInputLink && mViolationTypeLoaderService.GetSeverity("046") != Torrovio.Design.Models.ViolationSeverity.Ignore)
                        {
                            violation = ViolationFactory.CreateViolation("046", item.ConnectableId, item.PartId);
                            violations.Add(violation);
                        }
                        break;

                    default:
                        // A block that sends execution onward but receives none gets 042; an
                        // example is a block with one outgoing execution link and no inbound
                        // links. The else branch runs only when this test fails, and it needs zero
                        // input and zero output links of any kind. So a block wired only by data
                        // links gets neither code. A block with an outgoing execution link never
                        // reaches 041, even when 042 is set to Ignore.
                        if (hasOutputLink && !hasInputLink && mViolationTypeLoaderService.GetSeverity("042") != Torrovio.Design.Models.ViolationSeverity.Ignore)
                        {
                            violation = ViolationFactory.CreateViolation("042", item.ConnectableId, item.PartId);
                            violations.Add(violation);
                        }
                        else if (item.InputLinks.Count <= 0 && item.OutputLinks.Count <= 0 && mViolationTypeLoaderService.GetSeverity("041") != Torrovio.Design.Models.ViolationSeverity.Ignore)
                        {
                            violation = ViolationFactory.CreateViolation("041", item.ConnectableId, item.PartId);
                            violations.Add(violation);
                        }

                        break;
                }
            }

            return violations;
        }
    }
}
