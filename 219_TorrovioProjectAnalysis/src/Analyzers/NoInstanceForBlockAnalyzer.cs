/*
 * Reports rule 031 for each block in one automation whose instance id points to a component
 * outside the automation that is absent from the supplied external component ids. Blocks with no
 * instance id, and blocks whose instance ParentId equals the automation id, are left alone. The
 * whole scan is skipped when the rule's severity is Ignore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;
using RaltaRix.Design;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    [Service(typeof(INoInstanceForBlockAnalyzer), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
    [Violation("031", ViolationSeverity.Error, "Invalid block",
        "No component is associated with the connection block.",
        "Automation content", false)]
    public class NoInstanceForBlockAnalyzer : BaseAutomationAnalyzer, INoInstanceForBlockAnalyzer
    {
        #region Fields and Properties
        
        private readonly IViolationTypeLoaderService mViolationTypeLoaderService;
        
        #endregion
        
        #region Constructor
        
        public NoInstanceForBlockAnalyzer(IAnalyzerManager analyzerManager, 
            IViolationFactory violationFactory,
            IAnalysisHelper analysisHelper,
            IViolationTypeLoaderService violationTypeLoaderService) : base(analyzerManager, violationFactory, analysisHelper)
        {
            mViolationTypeLoaderService = violationTypeLoaderService;
        }
        
        #endregion
        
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
            
            var severityLevel = mViolationTypeLoaderService.GetSeverity("031");
            if (severityLevel == ViolationSeverity.Ignore)
            {
                return violations;
            }

            // Each block is judged on its own, so two blocks pointing at the same missing instance
            // produce two violations.
            foreach (var block in automationModel.Blocks)
            {
                // Blocks whose instance belongs to the automation itself are local controls and are skipped.
                if (!ComponentIdentity.IsNullOrEmpty(block.InstanceUniqueId) && !(block.InstanceUniqueId.ParentId == automationModel.Id))
                {
                    // The instance id is compared against every supplied id; an empty external
                    // list makes every external instance a violation.
                    var foundComponentId = externalComponentIds.Contains(block.InstanceUniqueId);

                    if (!foundComponentId)
                    {
                        // The violation names the block by its connectable and part ids, not by
                        // the missing instance id.
                        var violation = ViolationFactory.CreateViolation("031", block.ConnectableId, block.PartId);

                        violations.Add(violation);
                    }
                }
            }
            
            return violations;
        }
    }
}
