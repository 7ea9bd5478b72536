namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates CaseSyntax from a token stream.
/// </summary>
public interface ICaseSyntaxCreator : ISyntaxCreator
{
}
