namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates a do-while WhileLoopSyntax from a token stream.
/// </summary>
public interface IDoWhileLoopSyntaxCreator : ISyntaxCreator
{
}
