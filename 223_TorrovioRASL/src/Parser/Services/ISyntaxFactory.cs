namespace Torrovio.RASL.Parser.Services;

using Torrovio.RASL.Syntax;

/// <summary>
/// Defines an interface for a class that creates syntax objects from blocks of tokens.
/// </summary>
public interface ISyntaxFactory
{
    /// <summary>
    /// Create a syntax from a block of tokens.
    /// </summary>
    /// <param name="tokens">The block of tokens from which to create the syntax.</param>
    /// <param name="parentSyntaxType">The type of the parent syntax (optional).</param>
    /// <param name="throwIfNotFound">Should we throw an exception if we can't create a syntax?</param>
    /// <returns>The resulting syntax.</returns>
    Torrovio.RASL.Syntax.Syntax? CreateSyntax(TokenBlock tokens, Type parentSyntaxType, bool throwIfNotFound = true);

    /// <summary>
    /// Creates a list of syntaxes from the specified tokens.
    /// </summary>
    /// <param name="tokens">The tokens.</param>
    /// <param name="parentSyntaxType">Type of the parent syntax.</param>
    /// <returns>A list of created syntaxes.</returns>
    IEnumerable<Torrovio.RASL.Syntax.Syntax> CreateSyntaxList(TokenBlock tokens, Type parentSyntaxType);
}
