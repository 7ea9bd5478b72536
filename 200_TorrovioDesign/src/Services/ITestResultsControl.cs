namespace Torrovio.Design.Services;

/// <summary>
/// The service key of the control that shows a test's results in the autopilot (IAutopilotUIService.AddControl).
/// </summary>
public interface ITestResultsControl
{
}
