/*
 * Step naming a parent object and a method, with the method's result type and its out parameters
 * as string pairs.
 */
using System.Collections.Generic;
using Torrovio.Design.Models;

namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;

public class MethodStep : BaseAutomationStep
{
    public string ParentObject { get; set; }
    public string MethodName { get; set; }
    public string MethodResultType { get; set; }
    public Dictionary<string, string> OutParameters { get; set; }
}
