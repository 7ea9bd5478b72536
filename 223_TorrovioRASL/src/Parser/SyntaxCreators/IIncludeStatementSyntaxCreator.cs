namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates IncludeSyntax from a token stream.
/// </summary>
public interface IIncludeStatementSyntaxCreator : ISyntaxCreator
{
}
