namespace Torrovio.RASL.Parser.Services;

using Torrovio.RASL.Syntax;

/// <summary>
/// This interface defines a service that formats syntax nodes.
/// </summary>
public interface ISyntaxFormatter
{
    /// <summary>
    /// Formats the specified syntax node.
    /// </summary>
    /// <param name="syntaxNode">The syntax node.</param>
    void Format(SyntaxNode syntaxNode);
}
