/*
 * Flags Break calls on loops that still lead somewhere. A block reports rule 111 when it is a
 * ConnectableMethod on an instance assignable to ConnectableLoop, its requested DisplayName is
 * exactly Break, and it has at least one output link. GetRequestedProperties asks for DisplayName,
 * which Analyze then reads from each block's RequestedPropertyValues.
 */
using System;
using System.Collections.Generic;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;
using RaltaRix.Automation;
using RaltaRix.Controls;
using RaltaRix.Design;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    [Violation("111", ViolationSeverity.Warning, "Invalid break",
        "Break method has downstream execution blocks.",
        "Best practices", false)]
    [Service(typeof(ILoopBreakAnalyzer), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
    public class LoopBreakAnalyzer : BaseAutomationAnalyzer, ILoopBreakAnalyzer
    {
        #region Fields and Properties
        
        private readonly IViolationTypeLoaderService mViolationTypeLoaderService;
        
        #endregion
        
        #region Constructor
        
        public LoopBreakAnalyzer(IAnalyzerManager analyzerManager, 
            IViolationFactory violationFactory,
            IAnalysisHelper analysisHelper,
            IViolationTypeLoaderService violationTypeLoaderService) : base(analyzerManager, violationFactory, analysisHelper)
        {
            mViolationTypeLoaderService = violationTypeLoaderService;
        }
        
        #endregion
        
        protected internal override IEnumerable<RequestedProperty> GetRequestedProperties()
        {
            // Analyze looks DisplayName up in RequestedPropertyValues by this same name; a block
            // lacking that entry never matches.
            return new[] { new RequestedProperty() { OwnerFullTypeName = typeof(ConnectableMethod).FullName, PropertyName = "DisplayName", PropertyType = typeof(string) } };
        }
        
        public override IEnumerable<Violation> Analyze(AutomationModel automationModel,
            IEnumerable<ComponentIdentity> externalComponentIds)
        {
            if (automationModel == null)
            {
                throw new ArgumentNullException("automationModel");
            }
            if (externalComponentIds == null)
            {
                throw new ArgumentNullException("externalComponentIds");
            }
            var violations = new List<Violation>();
            var severityLevel = mViolationTypeLoaderService.GetSeverity("111");
            // When the rule is ignored, the blocks are not scanned at all and an empty list is
            // returned.
            if (severityLevel == ViolationSeverity.Ignore)
            {
                return violations;
            }

            /*Checking their is Break connectable method to loop or not*/
            foreach (var block in automationModel.Blocks)
            {
                // The tests short-circuit in order: a null InstanceType stops before
                // IsAssignableFrom, and a missing or non-string DisplayName stops before the
                // comparison. The name match is exact and case-sensitive, so break or Break Loop
                // are not reported. Any output link counts, whether data or execution.
                if (block.ConnectableType == typeof(ConnectableMethod) &&
                    block.InstanceType != null && typeof(ConnectableLoop).IsAssignableFrom(block.InstanceType) &&
                    block.RequestedPropertyValues.TryGetValue("DisplayName", out var displayName) &&
                    displayName is string displayNameValue && displayNameValue == "Break"
                    && block.OutputLinks.Count > 0)
                {
                    var violation = ViolationFactory.CreateViolation("111", block.ConnectableId, block.PartId);

                    violations.Add(violation);
                }
                
            }
            return violations;
        }
    }
}
