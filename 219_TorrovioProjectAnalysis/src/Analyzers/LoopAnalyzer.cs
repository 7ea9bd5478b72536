/*
 * Reports loop blocks in one automation whose ports have no outgoing execution link. A ForLoop
 * without Yielded gives 021, a ListLoop without ItemYielded gives 022, and a WhileLoop or
 * DoWhileLoop without Evaluate or without Iteration gives 023 or 024. Each rule's severity is
 * looked up, and the rule is skipped entirely when set to Ignore; the four checks run in sequence
 * and append to one list. A block missing several ports yields one violation per missing port, so
 * a WhileLoop with no execution links at all gets both 023 and 024. Only execution links count: a
 * data link leaving a port of the same name does not satisfy the rule.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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
using RaltaRix.Reflection;
using Torrovio.Controls;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    [Service(typeof(ILoopAnalyzer), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
    [Violation("021", ViolationSeverity.Warning, "Yielded",
        "No link connected to Yielded port.",
        "Connections", false)]
    [Violation("022", ViolationSeverity.Warning, "ItemYielded",
        "No link connected to ItemYielded port.",
        "Connections", false)]
    [Violation("023", ViolationSeverity.Warning, "While",
        "No link connected to While port.",
        "Connections", false)]
    [Violation("024", ViolationSeverity.Warning, "Do",
        "No link connected to Do port.",
        "Connections", false)]
    public class LoopAnalyzer : BaseAutomationAnalyzer, ILoopAnalyzer
    {
        #region Fields and Properties
        
        /// <summary>
        /// Supplies the configured severity for each rule code; Ignore disables that rule's check.
        /// </summary>
        private readonly IViolationTypeLoaderService mViolationTypeLoaderService;
        
        #endregion
        
        #region Constructor
        
        public LoopAnalyzer(IAnalyzerManager analyzerManager, 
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
            
            // A ForLoop block needs to be checked to see if the Yielded port is connected. If not, a violation will be added to the list.
            var severityLevel = mViolationTypeLoaderService.GetSeverity("021");
            if (severityLevel != ViolationSeverity.Ignore)
            {
                // A ForLoop passes if any one output link is an execution link from member
                // Yielded; links from other members, or non-execution links from Yielded, do not
                // count.
                var forLoopModelsWithoutYieldedLink = automationModel.Blocks.Where(b => b.ConnectableType == typeof(ForLoop) &&
                                                                                        !b.OutputLinks.Any(l => l.IsExecutionLink && l.FromMemberName == "Yielded"));
                foreach (var block in forLoopModelsWithoutYieldedLink)
                {
                    // Each violation carries the block's connectable id and part id, so it can be
                    // traced back to the specific block.
                    var violation = ViolationFactory.CreateViolation("021", block.ConnectableId, block.PartId);
                    violations.Add(violation);
                }
            }
            
            // Check that the list loop's ItemYielded port is connected.
            severityLevel = mViolationTypeLoaderService.GetSeverity("022");
            if (severityLevel != ViolationSeverity.Ignore)
            {
                var listLoopModelsWithoutYieldedLink = automationModel.Blocks.Where(b => b.ConnectableType == typeof(ListLoop) &&
                                                                                        !b.OutputLinks.Any(l => l.IsExecutionLink && l.FromMemberName == "ItemYielded"));
                foreach (var block in listLoopModelsWithoutYieldedLink)
                {
                    var violation = ViolationFactory.CreateViolation("022", block.ConnectableId, block.PartId);
                    violations.Add(violation);
                }
            }
            
            // Check while loops and do-while loops.
            severityLevel = mViolationTypeLoaderService.GetSeverity("023");
            if (severityLevel != ViolationSeverity.Ignore)
            {
                // WhileLoop and DoWhileLoop share this test, and the port checked for rule 023 is
                // the one named Evaluate.
                var whileLoopModelsWithoutYieldedLink = automationModel.Blocks.Where(b => (b.ConnectableType == typeof(WhileLoop) || b.ConnectableType == typeof(DoWhileLoop)) &&
                                                                                        !b.OutputLinks.Any(l => l.IsExecutionLink && l.FromMemberName == "Evaluate"));
                foreach (var block in whileLoopModelsWithoutYieldedLink)
                {
                    var violation = ViolationFactory.CreateViolation("023", block.ConnectableId, block.PartId);
                    violations.Add(violation);
                }
            }
            
            severityLevel = mViolationTypeLoaderService.GetSeverity("024");
            if (severityLevel != ViolationSeverity.Ignore)
            {
                // The same two loop types are scanned again, this time for the Iteration port
                // under rule 024; a block missing both ports appears in both result sets.
                var whileLoopModelsWithoutYieldedLink = automationModel.Blocks.Where(b => (b.ConnectableType == typeof(WhileLoop) || b.ConnectableType == typeof(DoWhileLoop)) &&
                                                                                        !b.OutputLinks.Any(l => l.IsExecutionLink && l.FromMemberName == "Iteration"));
                foreach (var block in whileLoopModelsWithoutYieldedLink)
                {
                    var violation = ViolationFactory.CreateViolation("024", block.ConnectableId, block.PartId);
                    violations.Add(violation);
                }
            }
            
            // Results are ordered by rule code first, then by block order within each rule.
            return violations;
        }
    }
}
