namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// One capability offered in the context action window: its capability profile name and the name shown.
/// </summary>
public class ContextActionCapabilityModel
{
    public string CapabilityName { get; set; }

    public string DisplayName { get; set; }
}
