namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates NewSyntax from a token stream.
/// </summary>
public interface INewSyntaxCreator : ISyntaxCreator
{
}
