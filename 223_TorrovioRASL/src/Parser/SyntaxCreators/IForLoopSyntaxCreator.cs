namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates ForLoopSyntax from a token stream.
/// </summary>
public interface IForLoopSyntaxCreator : ISyntaxCreator
{
}
