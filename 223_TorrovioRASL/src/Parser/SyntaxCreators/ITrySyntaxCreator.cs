namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates TryKeywordSyntax from a token stream.
/// </summary>
public interface ITrySyntaxCreator : ISyntaxCreator
{
}
