/*
 * Evaluates the fittings of a task and gets or sets data values, either for one fitting or for an
 * entry point's input parameter chosen by name. It raises started and ended events whose handlers
 * receive the fitting.
 */
namespace RaltaRix.Automation.Design.Debugging
{
    public interface IFittingEvaluator
    {
        event FittingEvaluationEventHandler FittingEvaluationStarted;
        event FittingEvaluationEventHandler FittingEvaluationEnded;
        /// <summary>
        /// The task info carries cancellation through Cancel and ThrowIfCancellationRequested.
        /// </summary>
        void EvaluateFittings(IEvaluationTaskInfo taskInfo);
        object GetFittingDataValue(IEvaluationFitting fitting);
        object GetInputParamDataValue(IEntryPoint entryPoint, string parameterName);
        void SetFittingDataValue(IEvaluationFitting fitting, object value);
        void SetInputParamDataValue(IEntryPoint entryPoint, string parameterName, object value);
    }
}
