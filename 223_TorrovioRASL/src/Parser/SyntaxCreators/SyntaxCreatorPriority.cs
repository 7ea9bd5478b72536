namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// This enumeration defines the priority of a syntax creator.
/// If multiple syntax creators are registered to handle the same tokens the one with the highest priority will be used.
/// </summary>
public enum SyntaxCreatorPriority
{
    /// <summary>
    /// When multiple Medium or Low priority creators handle the same tokens that use this priority will be used.
    /// </summary>
    Priority,

    /// <summary>
    /// High priority.
    /// </summary>
    High,

    /// <summary>
    /// Medium priority.
    /// </summary>
    Medium,

    /// <summary>
    /// Low priority.
    /// </summary>
    Low,

    /// <summary>
    /// Never create automatically.
    /// </summary>
    None,
}
