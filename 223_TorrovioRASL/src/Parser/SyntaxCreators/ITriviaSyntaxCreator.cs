namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates SyntaxTrivia from a token stream.
/// </summary>
public interface ITriviaSyntaxCreator : ISyntaxCreator
{
}
