namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates LocalsSyntax from a token stream.
/// </summary>
public interface ILocalsSyntaxCreator : ISyntaxCreator
{
}
