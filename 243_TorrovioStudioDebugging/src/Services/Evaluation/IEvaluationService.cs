using RaltaRix.Design;

namespace Torrovio.Studio.Debugging.Services.Evaluation
{
    /// <summary>
    /// Evaluates the automation open in the designer when the debugger pauses.
    /// </summary>
    public interface IEvaluationService
    {
        void EvaluateAutomation(ComponentIdentity automationId);

        void CancelActiveEvaluations(bool debugStopped);
    }
}
