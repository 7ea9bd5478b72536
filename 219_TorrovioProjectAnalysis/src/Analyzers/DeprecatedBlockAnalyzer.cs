/*
 * Reports violation 141 for every automation block whose connectable id text contains
 * "Deprecated". The block's DisplayName, which the analyzer requests as a property, is included in
 * the violation message. When 141 is set to Ignore, the analyzer returns an empty list without
 * looking at any block.
 */
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;
using System;
using System.Collections.Generic;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    /// <summary>Analyzer that is used to find ConnectionBlockModels whose connectable id contains "Deprecated"</summary>
    [Service(typeof(IDeprecatedBlockAnalyzer), SupportedContainers = SupportedContainers.Shell)]
    [Violation("141", ViolationSeverity.Error, "Deprecated Block", "Automation has deprecated block(s).", "Automation content")]
    public class DeprecatedBlockAnalyzer : BaseAutomationAnalyzer, IDeprecatedBlockAnalyzer
    {
        private readonly IViolationTypeLoaderService mViolationTypeLoaderService;
        /// <summary>
        /// This value is matched against the connectable id with a case-sensitive substring test.
        /// </summary>
        private const string DEPRECATED = "Deprecated";

        /// <summary>Initializes a new instance of the DeprecatedBlockAnalyzer class.</summary>
        public DeprecatedBlockAnalyzer(IAnalyzerManager analyzerManager, IViolationFactory violationFactory, IAnalysisHelper analysisHelper, IViolationTypeLoaderService violationTypeLoaderService)
            : base(analyzerManager, violationFactory, analysisHelper)
        {
            mViolationTypeLoaderService = violationTypeLoaderService;
        }

        /// <summary>Gets the requested properties in the form of a collection of RequestedProperty</summary>
        protected internal override IEnumerable<RequestedProperty> GetRequestedProperties()
        {
            // Requesting DisplayName for both connectable kinds makes it available in
            // RequestedPropertyValues when Analyze builds its message.
            return new[]
            {
                new RequestedProperty { OwnerFullTypeName = typeof(ConnectableProperties).FullName, PropertyName = nameof(ConnectableProperties.DisplayName), PropertyType = typeof(string) },
                new RequestedProperty { OwnerFullTypeName = typeof(ConnectableMethod).FullName, PropertyName = nameof(ConnectableMethod.DisplayName), PropertyType = typeof(string) }
            };
        }

        /// <summary>Analyzes the AutomationModel, passed in, for deprecated connection blocks</summary>
        public override IEnumerable<Violation> Analyze(AutomationModel automationModel, IEnumerable<ComponentIdentity> externalComponentIds)
        {
            if (automationModel == null)
                throw new ArgumentNullException(nameof(automationModel));

            var violations = new List<Violation>();

            // The severity is checked once before the loop. This differs from ContextKeyAnalyzer,
            // which checks severity separately for each key.
            if (mViolationTypeLoaderService.GetSeverity("141") == ViolationSeverity.Ignore)
                return violations;

            foreach (ConnectionBlockModel block in automationModel.Blocks)
            {
                // Any block type is considered, and the test is made against the ConnectableId's
                // string form.
                if (block.ConnectableId.ToString().Contains(DEPRECATED))
                {
                    // The lookup result is ignored. A missing name leaves displayName null, which
                    // string interpolation renders as empty text.
                    block.RequestedPropertyValues.TryGetValue(nameof(ConnectableProperties.DisplayName), out object displayName);

                    // One violation is created per deprecated block, so two deprecated blocks
                    // produce two entries.
                    Violation violation = ViolationFactory.CreateViolation("141", block.ConnectableId, $"Automation has deprecated block with name: {displayName}");
                    violations.Add(violation);
                }
            }
            return violations;
        }
    }
}
