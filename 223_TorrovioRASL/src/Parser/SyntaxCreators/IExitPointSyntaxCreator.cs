namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates ExitPointSyntax from a token stream.
/// </summary>
public interface IExitPointSyntaxCreator : ISyntaxCreator
{
}
