namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates ParallelSyntax from a token stream.
/// </summary>
public interface IParallelSyntaxCreator : ISyntaxCreator
{
}
