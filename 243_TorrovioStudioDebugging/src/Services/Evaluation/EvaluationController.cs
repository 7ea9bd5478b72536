/*
 * Decides when the paused automation gets evaluated and when its evaluations get cancelled, by
 * listening to debugger, designer and component-loader events. Initialize must run to subscribe,
 * and Dispose unsubscribes once. Three triggers funnel into EvaluateAutomation, which forwards an
 * ID only when it matches the automation of the debugger's paused link. The triggers are the
 * debugger pausing, the active designer switching to a design component while paused, and a
 * non-type-info design component finishing loading while paused. Resuming from a pause cancels
 * evaluations with debugStopped false, and detaching cancels them with true.
 */
using RaltaRix;
using RaltaRix.Automation.Debugging;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using System;

namespace Torrovio.Studio.Debugging.Services.Evaluation
{
    /// <summary>
    /// Controls the flow of evaluating automations
    /// </summary>
    [Service(typeof(IEvaluationController), ServiceType.Singleton, SupportedContainers.Studio)]
    public class EvaluationController : IEvaluationController, IStartupInitialization, IDisposable
    {
        #region Member Variables

        /// <summary>
        /// Makes Dispose idempotent so the handlers are removed only once.
        /// </summary>
        private bool mDisposing;
        private readonly IAutomationDebugger mDebugger;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IDesignComponentLoader mDesignComponentLoader;
        private readonly IEvaluationService mEvaluationService;
        /// <summary>
        /// Supplies the PausedLink whose automation ID is the only one ever evaluated.
        /// </summary>
        private readonly IAutomationDebuggerMux mAutomationDebugger;

        #endregion

        #region Constructors

        public EvaluationController(IAutomationDebuggerService debugger, IDesignerIndexService designerIndexService,
            IDesignComponentLoader designComponentLoader, IEvaluationService evaluationService, IAutomationDebuggerMux automationDebugger)
        {
            mDebugger = debugger;
            mDesignerIndexService = designerIndexService;
            mDesignComponentLoader = designComponentLoader;
            mEvaluationService = evaluationService;
            mAutomationDebugger = automationDebugger;
        }

        #endregion

        #region IStartupInitialization Implentation

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            // Hook up to debugger events for evaluating the automation
            mDebugger.StatusChanged += Debugger_StatusChanged;
            // A detach triggers cancellation regardless of the current status.
            mDebugger.Detached += Debugger_Detached;

            // If a designer changes its associated design component, that means
            // we loaded up the automation's design component, so we need to evaluate it.
            mDesignerIndexService.ActiveDesignerChanged += DesignerIndexService_ActiveDesignerChanged;

            // If a design component is initialized while paused, we need to evaluate it.
            mDesignComponentLoader.Initialized += DesignComponentLoader_Initialized;
        }

        /// <summary>
        /// Handles the Initialized event of the DesignComponentLoader control.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void DesignComponentLoader_Initialized(object sender, DesignComponentEventArgs e)
        {
            // Make sure we don't evaluate type info components
            if (mDebugger.IsPaused && !e.IsTypeInfo)
            {
                // Loads that happen while the debugger is running are ignored here. The Paused
                // status handler covers the active designer when a pause happens later.
                EvaluateAutomation(e.DesignComponent.UniqueId);
            }
        }

        /// <summary>
        /// Handles the active DesignerChanged event of the DesignerIndexService control.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void DesignerIndexService_ActiveDesignerChanged(object sender, DesignerChangedFileInformationEventArgs e)
        {
            // Eval automation if we are paused and the NewFileInfo type is a design component.
            if (mDebugger.IsPaused && e.NewFileInfo != null &&
                e.NewFileInfo.Type == DesignerType.DesignComponent)
            {
                // NewFileInfo may be null, and that case is skipped. The file ID is wrapped as a
                // ComponentIdentity so it can be compared with the paused link.
                EvaluateAutomation(new ComponentIdentity(e.NewFileInfo.Id));
            }
        }
        #endregion

        #region IDebuggerController Implementation

        /// <summary>
        /// Handles the StatusChanged event of the debugger control.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void Debugger_StatusChanged(object sender, DebugStatusEventArgs e)
        {
            // On pause, only the active designer is considered, with no type check.
            // EvaluateAutomation's ID filter rejects anything that is not the paused automation.
            if (e.NewStatus == DebugStatus.Paused)
            {
                var activeFileInfo = mDesignerIndexService.GetActiveDesigner();
                if (activeFileInfo != null)
                {
                    // A null active designer means nothing is evaluated on this pause.
                    EvaluateAutomation(new ComponentIdentity(activeFileInfo.Id));
                }
            }
            else if (e.NewStatus == DebugStatus.Running && e.PreviousStatus == DebugStatus.Paused)
            {
                // Only a Paused-to-Running transition cancels. Any other change into Running
                // leaves evaluations alone.
                mEvaluationService.CancelActiveEvaluations(false);
            }
        }

        /// <summary>
        /// Handles the Detached event of the debugger control.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void Debugger_Detached(object sender, EventArgs e)
        {
            // Passes true to tell fittings that debugging stopped, as opposed to execution simply
            // resuming.
            mEvaluationService.CancelActiveEvaluations(true);
        }

        /// <summary>
        /// Evaluates the specified automation.
        /// </summary>
        /// <param name="compId">Automation's component id.</param>
        private void EvaluateAutomation(ComponentIdentity compId)
        {
            // This filter stops evaluation of designers unrelated to the pause. For example, if
            // paused in automation X and the user opens designer Y, Y's ID does not match, so
            // nothing runs.
            if (mAutomationDebugger.PausedLink.AutomationId == compId)
            {
                mEvaluationService.EvaluateAutomation(compId);
            }
        }
        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Cleans up debugger event hooks.
        /// </summary>
        public void Dispose()
        {
            if (mDisposing)
            {
                return;
            }

            // The flag is set before unhooking, so a repeated or reentrant call returns early.
            mDisposing = true;

            // Remove debugger event hooks
            mDebugger.StatusChanged -= Debugger_StatusChanged;
            mDebugger.Detached -= Debugger_Detached;

            mDesignerIndexService.ActiveDesignerChanged -= DesignerIndexService_ActiveDesignerChanged;
            mDesignComponentLoader.Initialized -= DesignComponentLoader_Initialized;
        }
        #endregion
    }


}
