namespace Torrovio.RASL.Parser.SyntaxCreators;

using Torrovio.RASL.Syntax;

/// <summary>
/// Extension to the syntax creator interface specific to body syntax.
/// Adds a method for specifically creating BodySyntax from a token stream.
/// </summary>
public interface IBodySyntaxCreator : ISyntaxCreator
{
    /// <summary>
    /// Creates a BodySyntax from a token stream.
    /// </summary>
    /// <param name="tokens">The block of tokens from which to create the body syntax.</param>
    /// <param name="bodySyntax">The resulting syntax.</param>
    /// <returns>True is the syntax was create sucessfully.</returns>
    bool CreateBodySyntax(TokenBlock tokens, out BodySyntax bodySyntax);
}
