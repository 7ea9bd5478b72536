namespace Torrovio.Autopilot.Design.Suggestions;

/// <summary>
/// Represents the type of designer currently active for suggestion purposes.
/// </summary>
public enum SuggestionDesignerType
{
    /// <summary>
    /// Caption insight is rendered in the project explorer window.
    /// </summary>
    ProjectExplorer = 0,

    /// <summary>
    /// Caption insight is rendered within the automation designer screens.
    /// </summary>
    Automation = 1,

    /// <summary>
    /// Caption insight is rendered within the adapter designer screens.
    /// </summary>
    Adapter = 2,

    /// <summary>
    /// Caption insight is not available for the active designer.
    /// </summary>
    Unsupported = 3,
}
