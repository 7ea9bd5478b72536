namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates KeywordStatementSyntax from a token stream.
/// </summary>
public interface IKeywordStatementSyntaxCreator : ISyntaxCreator
{
}
