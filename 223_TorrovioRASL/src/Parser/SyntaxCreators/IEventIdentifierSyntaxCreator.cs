namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates EventIdentifierSyntax from a token stream.
/// </summary>
public interface IEventIdentifierSyntaxCreator : ISyntaxCreator
{
}
