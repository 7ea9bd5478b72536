namespace Torrovio.Design.Services;

/// <summary>
/// The service key of the control that starts a test from the autopilot (IAutopilotUIService.AddControl).
/// </summary>
public interface IStartTestControl
{
}
