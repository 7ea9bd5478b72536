/*
 * States an evaluation fitting can report, from None through Evaluated.
 */
namespace RaltaRix.Automation.Design.Debugging
{
    public enum EvaluationState
    {
        None,
        NotExecuted,
        Error,
        ControlNotCreated,
        Evaluated
    }
}
