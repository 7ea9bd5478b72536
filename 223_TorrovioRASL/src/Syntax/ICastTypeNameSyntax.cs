namespace Torrovio.RASL.Syntax;

/// <summary>
/// Defines a contract for syntax that has a cast type name.
/// </summary>
public interface ICastTypeNameSyntax
{
    /// <summary>
    /// Gets the cast type name.
    /// </summary>
    string CastTypeName { get; }
}
