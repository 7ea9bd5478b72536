namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates UseKeySyntax from a token stream.
/// </summary>
public interface IUseKeySyntaxCreator : ISyntaxCreator
{
}
