/*
 * Value step not tied to an application: source and target control and property names, an optional
 * static value and a sensitive-data flag.
 */
using Torrovio.Design.Models;

namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;

public class ValueStep : BaseAutomationStep
{
    public string GetValueControl { get; set; }
    public string GetValueProperty { get; set; }
    public string SetValueControl { get; set; }
    public string SetValueProperty { get; set; }
    public string StaticValue { get; set; }
    public bool IsSensitiveData { get; set; }
}
