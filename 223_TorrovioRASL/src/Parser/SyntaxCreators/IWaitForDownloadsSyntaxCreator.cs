namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates WaitForDownloadsSyntax from a token stream.
/// </summary>
public interface IWaitForDownloadsSyntaxCreator : ISyntaxCreator
{
}
