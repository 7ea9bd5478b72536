namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates NotConnectedSyntax from a token stream.
/// </summary>
public interface INotConnectedSyntaxCreator : ISyntaxCreator
{
}
