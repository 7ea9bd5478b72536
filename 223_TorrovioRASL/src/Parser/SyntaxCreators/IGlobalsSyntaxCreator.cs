namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates GlobalsSyntax from a token stream.
/// </summary>
public interface IGlobalsSyntaxCreator : ISyntaxCreator
{
}
