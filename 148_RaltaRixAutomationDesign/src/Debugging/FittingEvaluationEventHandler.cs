/*
 * Callback taking only the fitting, used by IFittingEvaluator's started and ended events.
 */
namespace RaltaRix.Automation.Design.Debugging
{
    public delegate void FittingEvaluationEventHandler(IEvaluationFitting fitting);
}
