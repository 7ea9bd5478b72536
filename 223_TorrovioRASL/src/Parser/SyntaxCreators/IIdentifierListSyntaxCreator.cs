namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates IdentifierListSyntax from a token stream.
/// </summary>
public interface IIdentifierListSyntaxCreator : ISyntaxCreator
{
}
