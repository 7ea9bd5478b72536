/*
 * Application step data: source and target control and property names, an optional static value
 * and a sensitive-data flag.
 */
namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;

public class ApplicationValueStep : BaseApplicationStep
{
    public string GetValueControl { get; set; }
    public string GetValueProperty { get; set; }
    public string SetValueControl { get; set; }
    public string SetValueProperty { get; set; }
    public string StaticValue { get; set; }
    public bool IsSensitiveData { get; set; }
}
