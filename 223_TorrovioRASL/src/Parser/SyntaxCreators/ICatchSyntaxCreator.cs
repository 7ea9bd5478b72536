namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates CatchSyntax from a token stream.
/// </summary>
public interface ICatchSyntaxCreator : ISyntaxCreator
{
}
