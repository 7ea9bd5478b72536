namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates DefaultCaseSyntax from a token stream.
/// </summary>
public interface IDefaultCaseSyntaxCreator : ISyntaxCreator
{
}
