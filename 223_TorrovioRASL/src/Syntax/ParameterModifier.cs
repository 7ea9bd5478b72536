namespace Torrovio.RASL.Syntax;

/// <summary>
/// Enumeration indicating any additional modifiers on a method parameter.
/// </summary>
public enum ParameterModifier
{
    /// <summary>
    /// No modifiers.
    /// </summary>
    None,

    /// <summary>
    /// This indicates that the parameter value is sent back as an out parameter (ref).
    /// </summary>
    Out
}
