/*
 * For-loop step whose start, increment and limit are kept as strings, with a loop name and a list
 * of body steps.
 */
using System.Collections.Generic;
using Torrovio.Design.Models;
using Torrovio.Interop;

namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;

public class ForLoopStartStep : BaseLoopStep, INestedStep
{
    public string Initial { get; set; }
    public string Increment { get; set; }
    public string Limit { get; set; }
    public string LoopName { get; set; }
    public List<BaseAutomationStep> LoopingSteps { get; set; }
    /// <summary>
    /// Returns body steps, then break steps, then completion steps, skipping null lists. The
    /// children's own nested steps are not included.
    /// </summary>
    public IEnumerable<BaseAutomationStep> GetAllNestedSteps()
    {
        List<BaseAutomationStep> allSteps = new List<BaseAutomationStep>();
        if (LoopingSteps != null)
        {
            allSteps.AddRange(LoopingSteps);
        }

        if (LoopBreakSteps != null)
        {
            allSteps.AddRange(LoopBreakSteps);
        }

        if (LoopCompleteSteps != null)
        {
            allSteps.AddRange(LoopCompleteSteps);
        }

        return allSteps;
    }
}
