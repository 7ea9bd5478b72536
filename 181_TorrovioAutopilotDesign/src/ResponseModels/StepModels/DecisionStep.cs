/*
 * Decision step not tied to an application: string-keyed case lists of child steps plus a default
 * list.
 */
using System.Collections.Generic;
using Torrovio.Design.Models;
using Torrovio.Interop;

namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;

public class DecisionStep : BaseAutomationStep, INestedStep
{
    public string Decision { get; set; }
    public string DecisionOperator { get; set; }
    public Dictionary<string, List<BaseAutomationStep>> Cases { get; set; }
    public List<BaseAutomationStep> DefaultCaseSteps { get; set; }
    /// <summary>
    /// Returns direct children only: case lists in the dictionary's enumeration order, then the
    /// default list. A null list stored as a case value makes AddRange throw.
    /// </summary>
    public IEnumerable<BaseAutomationStep> GetAllNestedSteps()
    {
        List<BaseAutomationStep> allSteps = new List<BaseAutomationStep>();
        if (Cases != null)
        {
            foreach (List<BaseAutomationStep> step in Cases.Values)
            {
                allSteps.AddRange(step);
            }
        }

        if (DefaultCaseSteps != null)
        {
            allSteps.AddRange(DefaultCaseSteps);
        }

        return allSteps;
    }
}
