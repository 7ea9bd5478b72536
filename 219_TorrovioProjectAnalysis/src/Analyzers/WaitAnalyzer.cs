/*
 * Finds wait blocks in an automation model that are missing expected execution links, and reports
 * each one as a violation. Analyze walks every block once. WaitForEvent blocks are checked for an
 * outgoing link from StartingSetup and one from TimedOut. Other blocks whose instance type is a
 * BaseWaitControl are checked only for the TimedOut link. Before each check, the severity
 * configured through the violation type loader is read, and a check set to Ignore is skipped
 * entirely.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Controls.Threading;
using RaltaRix.Design;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    /// <summary>
    /// Registered as a shared IWaitAnalyzer service, available in both the Studio and Designer
    /// containers.
    /// </summary>
    [Service(
        typeof(IWaitAnalyzer),
        serviceType: ServiceType.Shared,
        supportedContainers: SupportedContainers.Studio | SupportedContainers.Designer)]
    [Violation(
        ViolationCodes.NO_WAIT_FOR_EVENT_SETUP,
        ViolationSeverity.Warning,
        ViolationNames.NO_WAIT_FOR_EVENT_SETUP,
        "Logic to fire event should be connected to setup port.",
        "Connections",
        false)]
    [Violation(
        ViolationCodes.NO_WAIT_TIMEOUT,
        ViolationSeverity.Warning,
        ViolationNames.NO_WAIT_TIMEOUT,
        "The Timeout port does not have an outbound execution link.",
        "Best practices",
        false)]
    public class WaitAnalyzer: BaseAutomationAnalyzer, IWaitAnalyzer
    {
        /// <summary>
        /// Used only to read the currently configured severity of each code, so a check switched
        /// off by configuration costs nothing.
        /// </summary>
        private readonly IViolationTypeLoaderService mViolationTypeLoaderService;

        public WaitAnalyzer(
            IAnalyzerManager analyzerManager,
            IViolationFactory violationFactory,
            IAnalysisHelper analysisHelper,
            IViolationTypeLoaderService violationTypeLoaderService
            )
            : base(analyzerManager, violationFactory, analysisHelper)
        {
            mViolationTypeLoaderService = violationTypeLoaderService;
        }

        /// <summary>
        /// Returns a new list per call, which is empty when nothing is wrong, e.g. a WaitForEvent
        /// block with an execution link from StartingSetup but none from TimedOut yields exactly
        /// one 062 violation.
        /// </summary>
        public override IEnumerable<Violation> Analyze(AutomationModel automationModel,
            IEnumerable<ComponentIdentity> externalComponentIds)
        {
            if (automationModel == null)
            {
                throw  new ArgumentNullException(nameof(automationModel));
            }

            if (externalComponentIds == null)
            {
                throw new ArgumentNullException(nameof(externalComponentIds));
            }

            List<Violation> violations = [];
            
            // Just look for blocks that are WaitForEvent and check to see if they output a
            // navigation link from the "Timeout" output
            // To detect orphaned waits, we'll loop through all the model's blocks and look for outputs

            foreach (var block in automationModel.Blocks)
            {
                // A block with no links in or out is skipped, so a fully isolated wait block is
                // not reported by this analyzer.
                if (block.InputLinks.Count == 0 && block.OutputLinks.Count == 0)
                {
                    continue;
                }

                // The exact type match is tested first, so a WaitForEvent block never reaches the
                // BaseWaitControl branch and cannot receive the timeout violation twice.
                if (block.ConnectableType == typeof(WaitForEvent))
                {
                    // Check for missing exec link into Setup input
                    if (mViolationTypeLoaderService.GetSeverity(ViolationCodes.NO_WAIT_FOR_EVENT_SETUP) != ViolationSeverity.Ignore)
                    {
                        // Only execution links count; a data link leaving StartingSetup does not
                        // satisfy the check.
                        if (!block.OutputLinks.Any(l => l.IsExecutionLink && l.FromMemberName == "StartingSetup"))
                        {
                            // The part id is cast to int to select the factory overload that takes
                            // a component id and a part id.
                            var violation = ViolationFactory.CreateViolation(
                                ViolationCodes.NO_WAIT_FOR_EVENT_SETUP,
                                block.ConnectableId,
                                (int)block.PartId);

                            violations.Add(violation);
                        }
                    }

                    // Check for missing exec link into TimedOut output
                    if (mViolationTypeLoaderService.GetSeverity(ViolationCodes.NO_WAIT_TIMEOUT) != ViolationSeverity.Ignore)
                    {
                        if (!block.OutputLinks.Any(l => l.IsExecutionLink && l.FromMemberName == "TimedOut"))
                        {
                            var violation = ViolationFactory.CreateViolation(
                                ViolationCodes.NO_WAIT_TIMEOUT,
                                block.ConnectableId,
                                (int)block.PartId);

                            violations.Add(violation);
                        }
                    }
                }
                else if (typeof(BaseWaitControl).IsAssignableFrom(block.InstanceType))
                {
                    // Check for missing exec link into TimedOut output
                    if (mViolationTypeLoaderService.GetSeverity(ViolationCodes.NO_WAIT_TIMEOUT) != ViolationSeverity.Ignore)
                    {
                        if (!block.OutputLinks.Any(l => l.IsExecutionLink && l.FromMemberName == "TimedOut"))
                        {
                            var violation = ViolationFactory.CreateViolation(
                                ViolationCodes.NO_WAIT_TIMEOUT,
                                block.ConnectableId,
                                (int)block.PartId);

                            violations.Add(violation);
                        }
                    }
                }
            }

            return violations;
        }
    }
}
