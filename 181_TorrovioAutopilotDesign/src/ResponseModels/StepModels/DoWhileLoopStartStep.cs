/*
 * Do-while loop step with a condition variable, its initial value, a loop name, and separate Do
 * and While child lists on top of the inherited break and completion lists.
 */
using System.Collections.Generic;
using Torrovio.Design.Models;
using Torrovio.Interop;

namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;

public class DoWhileLoopStartStep : BaseLoopStep, INestedStep
{
    public string LoopConditionVariable { get; set; }
    public bool InitialValue { get; set; }
    public string LoopName { get; set; }
    public List<BaseAutomationStep> DoSteps { get; set; }
    public List<BaseAutomationStep> WhileSteps { get; set; }
    /// <summary>
    /// Returns direct children in the fixed order Do, While, Break, Complete, skipping null lists.
    /// For example, two Do steps, a null While list, one Break step and an empty Complete list give
    /// three steps.
    /// </summary>
    public IEnumerable<BaseAutomationStep> GetAllNestedSteps()
    {
        List<BaseAutomationStep> allSteps = new List<BaseAutomationStep>();
        if (DoSteps != null)
        {
            allSteps.AddRange(DoSteps);
        }

        if (WhileSteps != null)
        {
            allSteps.AddRange(WhileSteps);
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
