/*
 * Step that names a target label and may pass string input parameters to it.
 */
using System.Collections.Generic;
using Torrovio.Design.Models;

namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;

public class JumpToLabelStep : BaseAutomationStep
{
    public string JumpToLabelName { get; set; }
    public Dictionary<string, string> InputParameters;
}
