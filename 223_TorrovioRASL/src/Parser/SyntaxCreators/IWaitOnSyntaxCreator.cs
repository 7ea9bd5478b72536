namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates WaitOnSyntax from a token stream.
/// </summary>
public interface IWaitOnSyntaxCreator : ISyntaxCreator
{
}
