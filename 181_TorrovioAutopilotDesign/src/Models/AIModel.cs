namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// An AI model the user can pick in the AI call tracker: its shown name, the name sent in requests, and whether it is the chosen one.
/// </summary>
public class AIModel
{
    public string Name { get; set; }

    public string RequestName { get; set; }

    public bool IsSelected { get; set; }
}
