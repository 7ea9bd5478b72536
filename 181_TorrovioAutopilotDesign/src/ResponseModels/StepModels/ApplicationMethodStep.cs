/*
 * Application step that names a method, its result type and a string map of out parameters.
 */
using System.Collections.Generic;

namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;

public class ApplicationMethodStep : BaseApplicationStep
{
    public string MethodName { get; set; }
    public string MethodResultType { get; set; }
    public Dictionary<string, string> OutParameters { get; set; }
}
