namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates WaitAllSyntax from a token stream.
/// </summary>
public interface IWaitAllSyntaxCreator : ISyntaxCreator
{
}
