/*
 * Reports rule 032 for blocks in one automation whose connectable instance, looked up in the
 * component index, is a connectable host with at least one member prototype lacking a matching
 * member. Each block is reported at most once. Blocks whose instance is not an IConnectableHost,
 * including a null lookup result, are skipped without a check.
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
using RaltaRix.Design;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    [Service(typeof(INoMatchingMemberForBlockAnalyzer), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
    [Violation("032", ViolationSeverity.Error, "No matching member",
        "Invalid member from connection block.",
        "Automation content", false)]
    public class NoMatchingMemberForBlockAnalyzer : BaseAutomationAnalyzer, INoMatchingMemberForBlockAnalyzer
    {
        #region Fields and Properties
        
        private readonly IViolationTypeLoaderService mViolationTypeLoaderService;
        private readonly IComponentIndexService mComponentIndexService;
        
        #endregion
        
        #region Constructor
        
        public NoMatchingMemberForBlockAnalyzer(IAnalyzerManager analyzerManager, 
            IViolationFactory violationFactory,
            IAnalysisHelper analysisHelper,
            IViolationTypeLoaderService violationTypeLoaderService,
            IComponentIndexService componentIndexService) : base(analyzerManager, violationFactory, analysisHelper)
        {
            mViolationTypeLoaderService = violationTypeLoaderService;
            mComponentIndexService = componentIndexService;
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
            
            var severityLevel = mViolationTypeLoaderService.GetSeverity("032");
            if (severityLevel == ViolationSeverity.Ignore)
            {
                return violations;
            }

            foreach (var block in automationModel.Blocks)
            {
                // The instance is found by the block's connectable id; the type pattern below
                // fails for null, so unresolved blocks produce no violation.
                var automationInstance = mComponentIndexService.GetInstance(block.ConnectableId);
                if (automationInstance is IConnectableHost connectableHost)
                {
                    // Each item is cast to MemberPrototype as the loop runs, and only its
                    // MatchingMember is examined.
                    foreach (MemberPrototype memberPrototype in connectableHost.MemberPrototypes)
                    {
                        if (memberPrototype.MatchingMember is null)
                        {
                            var violation = ViolationFactory.CreateViolation("032", block.ConnectableId, block.PartId);

                            violations.Add(violation);
                            // Stopping at the first unmatched prototype keeps the report to one
                            // violation per block, so a host with three unmatched prototypes still
                            // yields one.
                            break;
                        }
                    }
                }
            }
            
            return violations;
        }
    }
}
