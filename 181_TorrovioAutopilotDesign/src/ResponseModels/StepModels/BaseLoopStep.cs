/*
 * Base for loop steps, holding the break and completion child step lists shared by every loop
 * step.
 */
using System.Collections.Generic;
using Torrovio.Design.Models;
using Torrovio.Interop;

namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;

public class BaseLoopStep : BaseAutomationStep
{
    public List<BaseAutomationStep> LoopBreakSteps { get; set; }
    public List<BaseAutomationStep> LoopCompleteSteps { get; set; }
}
