namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates GotoSyntax from a token stream.
/// </summary>
public interface IGotoSyntaxCreator : ISyntaxCreator
{
}
