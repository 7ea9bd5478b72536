namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates WhileLoopSyntax from a token stream.
/// </summary>
public interface IWhileLoopSyntaxCreator : ISyntaxCreator
{
}
