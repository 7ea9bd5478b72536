namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Encapsulates handling the Designer while running commands from Autopilot.
/// </summary>
public interface IAutopilotDesignerHelper
{
    /// <summary>
    /// Saves a Designer in preparation for running a command. Builds transaction ID for later.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <param name="name">Name of developer asset.</param>
    void SaveDesigner(string id, string name);
}
