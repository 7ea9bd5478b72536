/*
 * Checks the exit points of one automation that has an entry point. It reports rule 011 when a
 * scoped automation has more than one ExitPoint block, and rule 012 when it has none.
 * GetRequestedProperties asks for the UnitTest flag of EntryPoint so that Analyze can read it from
 * the entry block through the analysis helper. An entry point flagged as a unit test is exempt
 * from rule 012. Each rule is skipped when its configured severity is Ignore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;
using RaltaRix.Automation;
using RaltaRix.Design;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    [Service(typeof(IExitPointAnalyzer), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
    [Violation("011", ViolationSeverity.Error, "Invalid exit points",
        "Application methods can not have multiple exit points.",
        "Assets", false)]
    [Violation("012", ViolationSeverity.Warning, "No exit point",
        "Automation has an entry point but does not have an exit point.",
        "Best practices", false)]
    public class ExitPointAnalyzer : BaseAutomationAnalyzer, IExitPointAnalyzer
    {
        #region Fields and Properties
        
        /// <summary>
        /// Decides, from the automation id as a string, whether rule 011 applies to this automation
        /// at all.
        /// </summary>
        private readonly IStudioScopedAutomationHelper mStudioScopedAutomationHelper;
        private readonly IViolationTypeLoaderService mViolationTypeLoaderService;
        
        #endregion

        #region Constructor

        public ExitPointAnalyzer(IAnalyzerManager analyzerManager,
            IViolationFactory violationFactory,
            IAnalysisHelper analysisHelper,
            IStudioScopedAutomationHelper studioScopedAutomationHelper,
            IViolationTypeLoaderService violationTypeLoaderService) : base(analyzerManager, violationFactory, analysisHelper)
        {
            mStudioScopedAutomationHelper = studioScopedAutomationHelper;
            mViolationTypeLoaderService = violationTypeLoaderService;
        }

        #endregion
        
        /// <summary>
        /// Declares the EntryPoint boolean UnitTest as a value to gather for blocks; Analyze reads
        /// it at the entry block to exempt unit tests from rule 012.
        /// </summary>
        protected internal override IEnumerable<RequestedProperty> GetRequestedProperties()
        {
            return new[] { new RequestedProperty() { OwnerFullTypeName = typeof(EntryPoint).FullName, PropertyName = "UnitTest", PropertyType = typeof(bool) } };
        }

        public override IEnumerable<Violation> Analyze(AutomationModel automationModel,
            IEnumerable<ComponentIdentity> externalComponentIds)
        {
            if (automationModel == null)
            {
                throw new ArgumentNullException(nameof(automationModel));
            }
            if (externalComponentIds == null)
            {
                throw new ArgumentNullException(nameof(externalComponentIds));
            }
            
            // SingleOrDefault returns null when no EntryPoint block exists and throws
            // InvalidOperationException when more than one exists, so a model with two entry
            // blocks fails here instead of returning violations.
            var entryPointModel = automationModel.Blocks.SingleOrDefault(b => b.ConnectableType == typeof(EntryPoint));

            if (entryPointModel == null)
            {
                // Automations without an entry point fall outside both rules, so nothing is
                // reported for them.
                return Array.Empty<Violation>();
            }
            
            var violations = new List<Violation>();
            
            var severityLevel = this.mViolationTypeLoaderService.GetSeverity("011");

            // Rule 011 needs both a non-Ignore severity and a scoped automation; an unscoped
            // automation with three exit points yields no 011 violation.
            if (severityLevel != ViolationSeverity.Ignore && mStudioScopedAutomationHelper.IsScoped(automationModel.Id.ToString()))
            {
                // Example: two exit blocks give a count of 2, and 2 > 1, so one violation is
                // raised for the whole automation rather than one per extra exit.
                if (automationModel.Blocks.Count(b => b.ConnectableType == typeof(ExitPoint)) > 1)
                {
                    var violation = ViolationFactory.CreateViolation("011", automationModel.Id);
                    violations.Add(violation);
                }
            }

            severityLevel = mViolationTypeLoaderService.GetSeverity("012");
            var isUnitTest = this.AnalysisHelper.GetPropertyValue<bool>(entryPointModel, "UnitTest");
            // The two rules are checked independently: with one exit point neither fires, and with
            // zero exit points 012 fires unless the entry point is a unit test.
            if (severityLevel != ViolationSeverity.Ignore && !isUnitTest)
            {
                if (!automationModel.Blocks.Any(b => b.ConnectableType == typeof(ExitPoint)))
                {
                    var violation = ViolationFactory.CreateViolation("012", automationModel.Id);
                    violations.Add(violation);
                }
            }

            return violations;
        }
    }
}
