namespace Torrovio.RASL.Parser.SyntaxCreators;

using Torrovio.RASL.Syntax;

/// <summary>
/// Defines a contract for syntax creators.
/// </summary>
public interface ISyntaxCreator
{
    /// <summary>
    /// Gets the priority of the ISyntaxCreator relative to other ISyntaxCreators.
    /// </summary>
    SyntaxCreatorPriority Priority { get; }

    /// <summary>
    /// Gets the type of syntax created by this creator. (optional).
    /// </summary>
    Type SyntaxType { get; }

    /// <summary>
    /// Tries to create a syntax from a token stream.
    /// </summary>
    /// <param name="tokens">The block of tokens from which to try to create the syntax.</param>
    /// <param name="parentSyntaxType">The type of the parent syntax (optional).</param>
    /// <param name="syntax">If successful, the resulting syntax.</param>
    /// <returns>True if the syntax was successfully create, false if not.</returns>
    bool TryCreateSyntax(TokenBlock tokens, Type parentSyntaxType, out Syntax? syntax);
}
