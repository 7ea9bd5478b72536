/*
 * Connects open automation designers to the automation evaluator. EvaluateAutomation finds the
 * designer for an automation, collects its evaluation fittings and starts an evaluation.
 * ClearEvaluations walks every open designer, keeps only automation design components, and calls
 * EndEvaluation on each of their fittings. CancelActiveEvaluations first cancels the evaluator's
 * running tasks and then clears.
 */
using RaltaRix;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using System;
using System.Linq;

namespace Torrovio.Studio.Debugging.Services.Evaluation
{

    /// <summary>
    /// IEvaluationService implementation.
    /// </summary>
    [Service(typeof(IEvaluationService))]
    public class EvaluationService : IEvaluationService
    {
        #region Member Variables

        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IAutomationDesignerResolver mDesignerResolver;
        private readonly IAutomationEvaluator mAutomationEvaluator;
        private readonly IComponentInfoService mComponentInfoService;

        #endregion

        #region Constructors

        public EvaluationService(IDesignerIndexService designerIndexService, IAutomationDesignerResolver designerResolver,
            IAutomationEvaluator automationEvaluator, IComponentInfoService componentInfoService)
        {
            mDesignerIndexService = designerIndexService;
            mDesignerResolver = designerResolver;
            mAutomationEvaluator = automationEvaluator;
            mComponentInfoService = componentInfoService;
        }
        #endregion 

        #region IEvaluationService Implementation

        /// <summary>
        ///  Evaluates the specified automation.
        /// </summary>
        /// <param name="automationId">Automation Id to evaluate.</param>
        /// <exception cref="System.ArgumentNullException"/>
        public void EvaluateAutomation(ComponentIdentity automationId)
        {
            // An empty identity is rejected the same way as null.
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            // Get the designer for the automation
            var designer = mDesignerResolver.GetAutomationDesigner(automationId);
            // A closed automation has no designer, so the call quietly does nothing.
            if (designer == null)
            {
                // This is ok, we just don't evaluate automations which
                // aren't open anymore. It's not worth the effort to track open automations.
                return;
            }

            // Get the evaluation fittings (stop if there are none)
            var fittings = designer.GetEvaluationFittings();
            // With no fittings, no task is queued and neither the started nor the ended event
            // fires.
            if (!fittings.Any())
            {
                return;
            }

            // Start the evaluation
            mAutomationEvaluator.StartEvaluation(automationId, fittings);


        }

        /// <summary>
        /// Clear all active evalutions
        /// </summary>
        /// <param name="debugStopped">Stop evaluation because the debugger stopped or automation ran</param>
        public void ClearEvaluations(bool debugStopped)
        {
            foreach (var fileInfo in mDesignerIndexService.GetOpenDesigners())
            {
                // Designers that are not design components, and design components of another kind,
                // are skipped before any designer lookup.
                if (fileInfo.Type == DesignerType.DesignComponent && 
                    mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(fileInfo.Id), DesignComponentKind.Automation))
                {
                    var designer = mDesignerResolver.GetAutomationDesigner(new ComponentIdentity(fileInfo.Id));

                    // Clearing active evaluations just means clearing the evaluation cache
                    if (designer != null)
                    {
                        foreach (var fitting in designer.GetEvaluationFittings())
                        {
                            // The same debugStopped flag reaches every fitting of every open
                            // automation, not just the paused one.
                            fitting.EndEvaluation(debugStopped);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancel active evaluations
        /// </summary>        
        /// <param name="debugStopped">Stop evaluation because the debugger stopped or automation ran</param>
        public void CancelActiveEvaluations(bool debugStopped)
        {
            // Cancellation is only observed between fittings in EvaluateFittings, so fitting
            // evaluations already handed to the task runner are not stopped by this call.
            mAutomationEvaluator.CancelAllEvaluations();
            ClearEvaluations(debugStopped);
        }
        #endregion
    }
}
