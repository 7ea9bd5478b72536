namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// The service key of the Autopilot's control, the one the Autopilot window hosts
    /// (IControlService.GetControl&lt;IAutopilotControl&gt;()).
    /// </summary>
    public interface IAutopilotControl
    {
    }
}
