namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates GotoLabelSyntax from a token stream.
/// </summary>
public interface IGotoLabelSyntaxCreator : ISyntaxCreator
{
}
