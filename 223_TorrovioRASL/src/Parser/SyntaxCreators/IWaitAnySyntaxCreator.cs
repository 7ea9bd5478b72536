namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates WaitAnySyntax from a token stream.
/// </summary>
public interface IWaitAnySyntaxCreator : ISyntaxCreator
{
}
