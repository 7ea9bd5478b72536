namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates IdentifierSyntax from a token stream.
/// </summary>
public interface IIdentifierSyntaxCreator : ISyntaxCreator
{
}
