/*
 * Flags each block in an automation whose instance type is exactly the IRobotRuntimeHelperService
 * interface, and reports it as violation 171. The severity for 171 is looked up from the violation
 * type loader once per call; when it is Ignore, the analyzer returns an empty list without
 * scanning any block. Every matching block gets its own violation, keyed by its connectable and
 * part IDs, so three such blocks give three violations.
 */
using System;
using System.Collections.Generic;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;
using RaltaRixComponentIdentity = global::RaltaRix.Design.ComponentIdentity;
using Torrovio.RobotRuntimeHelper.Services;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    [Service(typeof(IRobotRuntimeHelperAnalyzer), ServiceType.Singleton, SupportedContainers.Studio)]
    [ViolationAttribute("171", Torrovio.Design.Models.ViolationSeverity.Warning, "Robot Runtime Helper", ViolationDescriptions.ROBOT_RUNTIME_HELPER, ViolationGroups.AUTOMATION_CONTENT, false)]
    internal class RobotRuntimeHelperAnalyzer : BaseAutomationAnalyzer, IRobotRuntimeHelperAnalyzer
    {
        private readonly IViolationTypeLoaderService mViolationTypeLoaderService;

        public RobotRuntimeHelperAnalyzer(IAnalyzerManager analyzerManager, IViolationFactory violationFactory, IAnalysisHelper analysisHelper, IViolationTypeLoaderService violationTypeLoaderService)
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
            // Severity is read before the loop so that a configured Ignore stops all work. Any
            // other level lets the scan run, and the level itself is not passed to the factory
            // here.
            var severity = mViolationTypeLoaderService.GetSeverity("171");

            if (severity == Torrovio.Design.Models.ViolationSeverity.Ignore)
            {
                return violations;
            }

            foreach (var block in automationModel.Blocks)
            {
                // Check if the block's instance type is IRobotRuntimeHelperService
                if (block.InstanceType == typeof(IRobotRuntimeHelperService))
                {
                    var violation = ViolationFactory.CreateViolation("171", block.ConnectableId, block.PartId);
                    violations.Add(violation);
                }
            }

            return violations;
        }
    }
}
