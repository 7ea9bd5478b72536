using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Design;
using System.Collections.Generic;

namespace Torrovio.Studio.Debugging.Services.Evaluation
{
    /// <summary>
    /// Raised when the evaluation of an automation's fittings starts or ends.
    /// </summary>
    /// <param name="automationId">The automation id.</param>
    /// <param name="fittings">The fittings evaluated.</param>
    public delegate void AutomationEvaluationEventHandler(ComponentIdentity automationId, List<IEvaluationFitting> fittings);

    /// <summary>
    /// Evaluates the fittings of an automation while the debugger is paused.
    /// </summary>
    public interface IAutomationEvaluator
    {
        event AutomationEvaluationEventHandler AutomationEvaluationStarted;

        event AutomationEvaluationEventHandler AutomationEvaluationEnded;

        void StartEvaluation(ComponentIdentity automationId, IEnumerable<IEvaluationFitting> fittings);

        void CancelAllEvaluations();
    }
}
