/*
 * Block of child steps with a label name and string input parameters.
 */
using System.Collections.Generic;
using Torrovio.Design.Models;

namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;

public class LabelStep : BaseAutomationStep
{
    public string LabelName { get; set; }
    public Dictionary<string, string> InputParameters;
    public List<BaseAutomationStep> LabelSteps { get; set; }
}
