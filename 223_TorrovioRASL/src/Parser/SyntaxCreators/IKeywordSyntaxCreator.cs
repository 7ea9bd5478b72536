namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates KeywordSyntax from a token stream.
/// </summary>
public interface IKeywordSyntaxCreator : ISyntaxCreator
{
}
