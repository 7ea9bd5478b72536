namespace Torrovio.Studio.Debugging.Services.Evaluation
{
    /// <summary>
    /// Starts and cancels evaluations as the debugger pauses, resumes and detaches (it works from its startup initialization).
    /// </summary>
    public interface IEvaluationController
    {
    }
}
