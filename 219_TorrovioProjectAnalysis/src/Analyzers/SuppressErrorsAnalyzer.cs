/*
 * Reports how an automation's SuppressErrors flag is set, as one of two mutually exclusive
 * violations: 071 when it is true and 072 when it is false. GetRequestedProperties declares the
 * Automator's boolean SuppressErrors property, and Analyze reads that value back through
 * AnalysisHelper.GetPropertyValue under the same property name. Both codes default to Ignore in
 * their attributes, so nothing is reported unless the severity loader returns another level. At
 * most one violation is returned per automation, and it is keyed by the automation's ID.
 */
using System;
using System.Collections.Generic;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;
using RaltaRixAutomator = RaltaRix.Automation.Automator;
using RaltaRixComponentIdentity = global::RaltaRix.Design.ComponentIdentity;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    [Service(typeof(ISuppressErrorsAnalyzer), ServiceType.Singleton, SupportedContainers.Studio)]
    [ViolationAttribute("071", Torrovio.Design.Models.ViolationSeverity.Ignore, "SuppressErrors enabled", ViolationDescriptions.SUPPRESS_ERRORS_ENABLED, ViolationGroups.RUNTIME, false)]
    [ViolationAttribute("072", Torrovio.Design.Models.ViolationSeverity.Ignore, "SuppressErrors disabled", ViolationDescriptions.SUPPRESS_ERRORS_DISABLED, ViolationGroups.RUNTIME, false)]
    public class SuppressErrorsAnalyzer : BaseAutomationAnalyzer, ISuppressErrorsAnalyzer
    {
        private readonly IViolationTypeLoaderService mViolationTypeLoaderService;

        public SuppressErrorsAnalyzer(IAnalyzerManager analyzerManager, IViolationFactory violationFactory, IAnalysisHelper analysisHelper, IViolationTypeLoaderService violationTypeLoaderService)
            : base(analyzerManager, violationFactory, analysisHelper)
        {
            mViolationTypeLoaderService = violationTypeLoaderService;
        }

        protected internal override IEnumerable<RequestedProperty> GetRequestedProperties()
        {
            return new[]
            {
                new RequestedProperty
                {
                    // The owner is named by the Automator type's full name. PropertyName must
                    // match the string that Analyze passes to GetPropertyValue.
                    OwnerFullTypeName = typeof(RaltaRixAutomator).FullName,
                    PropertyName = "SuppressErrors",
                    PropertyType = typeof(bool),
                },
            };
        }

        public override IEnumerable<Violation> Analyze(AutomationModel automationModel, IEnumerable<RaltaRixComponentIdentity> externalComponentIds)
        {
            if (automationModel == null)
            {
                throw new ArgumentNullException(nameof(automationModel));
            }

            var violations = new List<Violation>();
            var suppressErrorsValue = AnalysisHelper.GetPropertyValue<bool>(automationModel, "SuppressErrors");

            // Each branch pairs a severity check with the flag value. When 071 is Ignore and the
            // flag is true, the else branch still fails its !suppressErrorsValue test, so the list
            // comes back empty. With the flag false and 072 at Warning, only a 072 violation is
            // returned.
            if (mViolationTypeLoaderService.GetSeverity("071") != Torrovio.Design.Models.ViolationSeverity.Ignore &&
                suppressErrorsValue)
            {
                var violation = ViolationFactory.CreateViolation("071", automationModel.Id);

                violations.Add(violation);
            }
            else if (mViolationTypeLoaderService.GetSeverity("072") != Torrovio.Design.Models.ViolationSeverity.Ignore &&
                     !suppressErrorsValue)
            {
                var violation = ViolationFactory.CreateViolation("072", automationModel.Id);

                violations.Add(violation);
            }

            return violations;
        }
    }
}
