using RaltaRix.Automation.Design.Debugging;

namespace Torrovio.Studio.Debugging.Services.Evaluation
{
    /// <summary>
    /// Gives the text and details shown for an evaluated fitting.
    /// </summary>
    public interface IEvaluationInfoService
    {
        void GetEvaluationInfo(EvaluationState evalState, object value, IEvaluationFitting fitting, out string valueText, out string details);
    }
}
