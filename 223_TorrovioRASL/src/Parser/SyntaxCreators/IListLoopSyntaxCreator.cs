namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates ListLoopSyntax from a token stream.
/// </summary>
public interface IListLoopSyntaxCreator : ISyntaxCreator
{
}
